
/*
 * Creates gateway logic for a site and gateway ID from a client app source.
 */
namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    public interface IGatewayLogicFactory
    {
        IGatewayLogic CreateGatewayLogic(string site, string gatewayId, Logic.Components.ClientApps.ClientAppSource clientAppSource);
    }
}
