/*
 * Holds the certificate-check switches shared by client and server TLS implementations: revocation
 * checking and host name checking.
 */
using ValreTix.Security.Enums;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ValreTix.Security
{
    public interface ITlsBase
    {
        bool CheckCRL { get; set; }

        bool CheckHostName { get; set; }
    }
}
