using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;
using Shared.Client.Url;
using Xunit;

namespace Tests.Client
{
    public class TokenParserTests
    {
        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static string Jwt(string payloadJson, bool deflate)
        {
            var payload = Encoding.UTF8.GetBytes(payloadJson);
            if (deflate)
            {
                using (var output = new MemoryStream())
                {
                    using (var deflater = new DeflateStream(output, CompressionMode.Compress))
                    {
                        deflater.Write(payload, 0, payload.Length);
                    }
                    payload = output.ToArray();
                }
            }
            var header = deflate ? "{\"alg\":\"RS256\",\"zip\":\"DEF\"}" : "{\"alg\":\"RS256\"}";
            return Base64Url(Encoding.UTF8.GetBytes(header)) + "." + Base64Url(payload) + ".c2lnbmF0dXJl";
        }

        [Fact]
        public void ClaimsTokenPayloadIsRead()
        {
            var jwt = Jwt("{\"tokenId\":\"c-1\",\"distinguishedName\":\"CN=ann,OU=local\",\"plainClaims\":{\"user\":\"ann\"}}", false);

            var token = TokenParser.ParseClaimsToken(jwt);

            Assert.Equal(jwt, token.Token);
            Assert.Equal("c-1", token.Info.TokenId);
            Assert.Equal("CN=ann,OU=local", token.Info.DistinguishedName);
        }

        [Fact]
        public void DeflatedEntitlementTokensBecomeSitesWithGatewaysAndEntitlements()
        {
            var entitlementJwt = Jwt("{\"tokenId\":\"e-1\",\"allocatedIp\":{\"v4\":\"10.0.0.7\"},\"entitlements\":[{\"name\":\"ssh\",\"actions\":[{\"action\":\"allow\",\"hosts\":[\"10.1.0.0/16\"]}]}]}", true);
            var response = new AuthorizationResponseContract
            {
                Sites = new List<SiteInfoContract>
                {
                    new SiteInfoContract
                    {
                        SiteId = "s-1", SiteName = "Office", ShortName = "OF", VpnProtocol = "dtls", EntitlementToken = entitlementJwt,
                        Gateways = new List<GatewayContract> { new GatewayContract { Name = "gw1", Host = "127.0.0.1:4433", Weight = 100 } },
                        Routing = new RoutingContract { Routes = new List<string> { "10.1.0.0/16" } }
                    }
                },
                MessageOfTheDay = "hello"
            };

            var data = TokenParser.ParseAuthorizationData(response);

            var token = Assert.Single(data.Tokens);
            Assert.Equal(entitlementJwt, token.Raw);
            Assert.Equal("e-1", token.TokenInfo.TokenId);
            Assert.Equal("10.0.0.7", token.TokenInfo.AllocatedIpv4);
            Assert.Equal("s-1", token.SiteInfo.Id);
            Assert.Equal(ConnectionHandshake.Dtls, Assert.Single(token.SiteInfo.Gateways).VpnProtocol);
            Assert.Equal("127.0.0.1:4433", token.SiteInfo.Gateways[0].VpndUrl);
            Assert.Equal(new List<string> { "10.1.0.0/16" }, token.SiteInfo.Routes);
            Assert.Equal("ssh", Assert.Single(Assert.Single(data.SiteEntitlements).Entitlements).Name);
            Assert.Equal("hello", data.MessageOfTheDay);
        }

        [Fact]
        public void UntrustedClaimsTokensCompareByValue()
        {
            var first = new UntrustedClaimsToken();
            var second = new UntrustedClaimsToken();
            first.AddClaim("os", "linux");
            second.AddClaim("os", "linux");
            first.AddReasonClaim("ssh", "maintenance");
            second.AddReasonClaim("ssh", "maintenance");
            Assert.Equal(first, second);

            second.AddReasonClaim("ssh", "other");
            Assert.NotEqual(first, second);
            Assert.Null(TokenParser.CreateUntrustedClaimsToken(null));
        }

        [Fact]
        public void ControllerUrlIsMadeHttpsAndReadsItsConfiguration()
        {
            var config = Base64Url(Encoding.UTF8.GetBytes("{\"caFingerprint\":\"ABCD\",\"identityProviderName\":\"local\",\"spa\":{\"name\":\"k1\",\"key\":\"s3cret\"}}"));

            var uri = UrlFormatter.ValidateControllerUrl($"controller.test:8443/?config={config}", out var contract);

            Assert.Equal(new Uri($"https://controller.test:8443/?config={config}"), uri);
            Assert.Equal("ABCD", contract.CaFingerprint);
            Assert.Equal("local", contract.IdentityProviderName);
            Assert.Equal("k1", contract.Spa.Name);
            Assert.Equal(config, UrlFormatter.GetUrlConfig(new Uri($"https://controller.test:8443/?config={config}")));
        }

        [Fact]
        public void MalformedControllerUrlsAreRefusedWithATextForTheUser()
        {
            var notHttps = Assert.Throws<UrlException>(() => UrlFormatter.ValidateControllerUrl("http://controller.test/", out _));
            Assert.Equal("The address is not in a valid format.", notHttps.UserFriendlyError);
            Assert.Throws<UrlException>(() => UrlFormatter.ValidateControllerUrl("https://controller.test/?config=%%%", out _));
        }
    }
}
