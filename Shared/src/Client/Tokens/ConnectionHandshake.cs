/*
 * Chooses the handshake for a connection: TLS over a stream, or DTLS over datagrams.
 */
namespace Shared.Client.Tokens
{
    public enum ConnectionHandshake
    {
        Tls,
        Dtls
    }
}
