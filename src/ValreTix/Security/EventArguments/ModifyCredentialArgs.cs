using System.ServiceModel.Description;

namespace ValreTix.Security.EventArguments
{
    /// <summary>
    /// Lets a handler adjust the client credentials before they are used.
    /// </summary>
    public class ModifyCredentialArgs
    {
        /// <summary>
        /// Credentials like CertificateValidationMode used for the Client.
        /// </summary>
        public ClientCredentials Credentials;

    }
}
