/*
 * Describes the server side: wrapping an accepted stream in TLS, listening on an address and port,
 * and announcing each connection through OnConnect.
 */
using ValreTix.Security.Delegates;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace ValreTix.Security
{
    public interface ITlsServerSecurity : ITlsBase
    {
        Stream Connect(Stream OuterStream);

        event OnConnectDelegate OnConnect;

        void Listen(IPAddress Address, int Port);
    }
}
