/*
 * Checks a TLS server's certificate chain for the client side of a BouncyCastle handshake, and
 * supplies the client's own certificate and key when the server asks for them.
 * NotifyServerCertificate runs a PKIX path validation against the trust anchors held by the owning
 * TlsBouncyCastle, then checks the leaf's common name against the remote host name.
 * GetClientCredentials wraps the owner's client certificate and private key. Both methods read
 * their settings from the owner passed in at construction, so the owner's anchors, flags and
 * credentials must be set before the handshake starts.
 */
using System;
using System.Collections;
using System.IO;
using ValreTix.Security;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Pkix;
using Org.BouncyCastle.Utilities.Collections;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

class CertificateAuthentication : TlsAuthentication {
    private TlsBouncyCastle connection;
    private TlsClientContext context;

    public CertificateAuthentication(TlsBouncyCastle owner, TlsClientContext clientContext) {
        connection = owner;
        context = clientContext;
    }

    public void NotifyServerCertificate(Certificate serverCertificate)
    {
            Logger.Write("Certificate Chain received:");
            Logger.Write(CertificateText.DescribeCertificateChain(serverCertificate));

            // Validation needs at least one anchor, so an empty set stops the handshake here
            // rather than inside the validator.
            ISet anchors = this.connection.TrustedAnchors;
            if (anchors.Count == 0)
            {
                throw new Exception("Must have at least one trusted root");
            }
            ArrayList storeContents = new ArrayList();
            IX509Store store = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(storeContents));
            IList chain = new ArrayList();
            // Certificates are added in the order the server sent them, and PkixCertPath takes the
            // first one as the server's own certificate.
            X509CertificateStructure[] structures = serverCertificate.GetCertificateList();
            for (int index = 0; index < structures.Length; index++)
            {
                X509CertificateStructure structure = structures[index];
                chain.Add(new X509Certificate(structure));
            }
            PkixCertPath path = new PkixCertPath(chain);
            PkixCertPathValidator validator = new PkixCertPathValidator();
            PkixParameters parameters = new PkixParameters(anchors);
            parameters.AddStore(store);
            // One flag turns on both revocation checking and lookup of extra locations, so CRL
            // checks are either fully on or fully off.
            parameters.SetAdditionalLocationsEnabled(this.connection.CheckCRL);
            parameters.IsRevocationEnabled = this.connection.CheckCRL;

            // This call throws if the chain does not lead to one of the anchors, so nothing after
            // it runs for an invalid chain.
            validator.Validate(path, parameters);

            X509Certificate serverCert = new X509Certificate(serverCertificate.GetCertificateList()[0]);
            IList commonNames = serverCert.SubjectDN.GetValueList(X509Name.CN);
            if (commonNames.Count == 0)
            {
                throw new TlsFatalAlert(AlertDescription.unrecognized_name);
            }
            if (this.connection.CheckHostName)
            {
                // Only the first common name is compared, and the comparison is exact and
                // case-sensitive, so "Server" would not match "server".
                if (commonNames[0].ToString() != this.connection.RemoteHostName)
                {
                    throw new TlsFatalAlert(AlertDescription.unrecognized_name);
                }
            }
    }

    public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
    {
        Certificate certs = this.connection.ClientCertificate;
        Logger.Write("Credentials Sent:");
        Logger.Write(CertificateText.DescribeCertificateChain(certs));

        // From TLS 1.2 on the signature must use an algorithm that the server's request lists.
        SignatureAndHashAlgorithm algorithm = null;
        // Before TLS 1.2 the algorithm stays null; under 1.2 it also stays null when the request
        // lists no RSA entry.
        if (TlsUtilities.IsTlsV12(this.context))
        {
            foreach (SignatureAndHashAlgorithm supported in certificateRequest.SupportedSignatureAlgorithms)
            {
                if (supported.Signature == SignatureAlgorithm.rsa)
                {
                    algorithm = supported;
                    break;
                }
            }
        }
        return new DefaultTlsSignerCredentials(this.context, certs, this.connection.ClientPrivateKey, algorithm);
    }
}
