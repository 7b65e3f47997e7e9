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

    public override TlsAuthentication GetAuthentication()
    {
        return this;
    }

    public override CipherSuite SelectCipherSuite(CipherSuite[] CipherSuites)
    {
        return CipherSuites[0];
    }

    public override CompressionMethod SelectCompressionMethod(CompressionMethod[] CompressionMethods)
    {
        return CompressionMethod.NULL;
    }

    public void NotifyServerCertificate(Certificate serverCertificate)
    {

    }

    public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
    {
        return new DefaultTlsSignerCredentials(context, this.server.ClientCertificate, this.server.ClientPrivateKey);
    }
}
