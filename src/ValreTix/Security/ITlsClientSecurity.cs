/*
 * Describes what a client-side TLS implementation supplies: wrapping an existing stream in TLS for
 * a given address, opening a stream to an address and port, and, for HTTP use, reporting its
 * provider and adjusting credentials and bindings through argument objects.
 */
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using ValreTix.Security.Enums;
using System.Security.Authentication;
using ValreTix.Security.EventArguments;

namespace ValreTix.Security
{
    public interface ITlsClientSecurity : ITlsBase
    {
        Stream TlsStream(string Address, Stream OuterStream);

        #region Http

        Stream OpenStream(string Address, int Port);

        /// <summary>
        /// Nullable, so an implementation may report no HTTP provider at all.
        /// </summary>
        HttpProvider? HttpProvider { get; }

        void ModifyCredentials(ModifyCredentialArgs args);

        void ModifyBindings(ModifyBindingsArgs args);

        #endregion
    }
}
