/*
 * Tests TlsServerWindows with the Server certificate and an echo handler. One test reaches it with
 * a TlsClientWindows that validates the server through TrustedByCa and expects TLS 1.3. The other
 * requires client certificates and, through the validation callback, checks the subject of each of
 * three clients: a TlsClientWindows with a certificate, and TlsClientBouncyCastle clients loaded
 * from PFX and from an encrypted PEM key.
 */
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using ValreTix.Security;
using Xunit;
using static TestSupport;

public class TlsServerWindowsTests
{
    static int Listen(TlsServerWindows server)
    {
        server.Certificate = Server;
        server.OnConnect += EchoLine;
        int port = FreePort();
        server.Listen(IPAddress.Loopback, port);
        return port;
    }

    [Fact]
    public void ListenAnswersALineOverSslStream()
    {
        int port = Listen(new TlsServerWindows());
        var client = new TlsClientWindows();
        client.ValidateServerCertificate = (sender, certificate, chain, errors) => TrustedByCa(certificate);
        Stream stream = AfterStrayClients(port, () => Open(client, port));
        Assert.Equal(SslProtocols.Tls13, ((SslStream)stream).SslProtocol);
        Assert.Equal("hello", SendLine(stream, "hello"));
    }

    [Fact]
    public void ServerSeesEachClientsCertificate()
    {
        string seen = null;
        var server = new TlsServerWindows { ClientAuthentication = true };
        // The callback accepts every certificate and only records its subject, which is null when
        // no certificate arrives.
        server.CertificateValidationCallback = (sender, certificate, chain, errors) => { seen = certificate?.Subject; return true; };
        int port = Listen(server);

        var windows = new TlsClientWindows(Client);
        windows.ValidateServerCertificate = (sender, certificate, chain, errors) => TrustedByCa(certificate);
        Assert.Equal("one", SendLine(Open(windows, port), "one"));
        Assert.Equal("CN=Test Client", seen);

        var fromPfx = new TlsClientBouncyCastle();
        fromPfx.AddTrustedRoot(Pem(Ca));
        fromPfx.LoadFromPfx(Pfx(Client), Password);
        // Resetting seen makes the check below reflect this connection alone.
        seen = null;
        // The "Credentials Sent:" log line shows that the client sent its own certificate.
        Assert.Contains("Credentials Sent:", Logged(() => Assert.Equal("two", SendLine(Open(fromPfx, port), "two"))));
        Assert.Equal("CN=Test Client", seen);

        var fromPem = new TlsClientBouncyCastle();
        fromPem.AddTrustedRoot(Pem(Ca));
        // The key is the encrypted PEM, so the password is needed to read it.
        fromPem.SetCertificateFromByteArray(Pem(Client), EncryptedKeyPem(Client), Password);
        seen = null;
        Assert.Contains("Credentials Sent:", Logged(() => Assert.Equal("three", SendLine(Open(fromPem, port), "three"))));
        Assert.Equal("CN=Test Client", seen);
    }
}
