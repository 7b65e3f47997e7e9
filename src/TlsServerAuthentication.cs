/*
 * Acts as the server side of a BouncyCastle TLS handshake, choosing the first offered cipher suite
 * and no compression. It presents the owner's certificate and private key for both RSA key
 * exchange and RSA signing. It also serves as its own TlsAuthentication and ignores the peer's
 * certificate.
 */
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using ValreTix.Security;

class TlsServerAuthentication : DefaultTlsServer, TlsAuthentication
{
    private TlsServerBouncyCastle server;

    public TlsServerAuthentication(TlsServerBouncyCastle owner)
    {
        server = owner;
    }

    public TlsAuthentication GetAuthentication()
    {
        return this;
    }

    public override int GetSelectedCipherSuite()
    {
        // Takes index 0 of the offered suites without checking it against any list of its own.
        return mSelectedCipherSuite = mOfferedCipherSuites[0];
    }

    public override byte GetSelectedCompressionMethod()
    {
        return CompressionMethod.cls_null;
    }

    protected override TlsEncryptionCredentials GetRsaEncryptionCredentials()
    {
        return new DefaultTlsEncryptionCredentials(mContext, this.server.ClientCertificate, this.server.ClientPrivateKey);
    }

    protected override TlsSignerCredentials GetRsaSignerCredentials()
    {
        return (TlsSignerCredentials)GetClientCredentials(null);
    }

    public void NotifyServerCertificate(Certificate serverCertificate)
    {

    }

    public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
    {
        return new DefaultTlsSignerCredentials(mContext, this.server.ClientCertificate, this.server.ClientPrivateKey);
    }
}
