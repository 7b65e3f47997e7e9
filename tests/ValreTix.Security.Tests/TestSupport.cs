/*
 * Creates test certificates once, when the type is first used: two self-signed CAs, plus a server
 * and a client certificate issued by the first CA. Helpers export them as PEM, as an encrypted PEM
 * key or as PFX. Other helpers pick a port, capture log lines, retry connects until a listener is
 * up, and exchange one line over a stream. Test parallelization is turned off, so a Logged capture
 * only sees messages from the test that is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Certificates made for the tests (two CAs, and a server and a client certificate signed by the first), and the line exchange and log capture they share.
/// </summary>
static class TestSupport
{
    /// <summary>
    /// This password protects every PFX export and reload, as well as the encrypted PEM key.
    /// </summary>
    public const string Password = "secret";
    /// <summary>
    /// Static initializers run in textual order, so Ca must stay declared before Server and Client,
    /// which are signed with it.
    /// </summary>
    public static readonly X509Certificate2 Ca = Make("CN=Test CA", null);
    public static readonly X509Certificate2 OtherCa = Make("CN=Other CA", null);
    public static readonly X509Certificate2 Server = Make("CN=localhost", Ca);
    public static readonly X509Certificate2 Client = Make("CN=Test Client", Ca);

    static X509Certificate2 Make(string name, X509Certificate2 issuer)
    {
        using RSA key = RSA.Create(2048);
        var request = new CertificateRequest(name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The CA flag is set only for self-signed certificates, with no path length limit, and the
        // extension is marked critical.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(issuer == null, false, 0, true));
        // Each certificate is valid from one day ago; CAs run two days ahead and issued
        // certificates one day, so the issued ones expire first.
        DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1), to = DateTimeOffset.UtcNow.AddDays(issuer == null ? 2 : 1);
        using X509Certificate2 cert = issuer == null ? request.CreateSelfSigned(from, to)
            : request.Create(issuer, from, to, RandomNumberGenerator.GetBytes(8)).CopyWithPrivateKey(key);
        // The certificate is reloaded from PFX with the Exportable flag so that KeyPem,
        // EncryptedKeyPem and Pfx can later export its private key.
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx, Password), Password, X509KeyStorageFlags.Exportable);
    }

    public static byte[] Pem(X509Certificate2 cert) => Encoding.ASCII.GetBytes(cert.ExportCertificatePem());

    /// <summary>
    /// ExportRSAPrivateKeyPem writes the unencrypted PKCS#1 form of the key.
    /// </summary>
    public static byte[] KeyPem(X509Certificate2 cert) => Encoding.ASCII.GetBytes(cert.GetRSAPrivateKey().ExportRSAPrivateKeyPem());

    public static byte[] EncryptedKeyPem(X509Certificate2 cert)
    {
        var text = new StringWriter();
        // BouncyCastle's PemWriter writes the key pair as OpenSSL-style PEM, encrypted with
        // DES-EDE3-CBC under Password.
        new Org.BouncyCastle.OpenSsl.PemWriter(text).WriteObject(Org.BouncyCastle.Security.DotNetUtilities.GetRsaKeyPair(cert.GetRSAPrivateKey()),
            "DES-EDE3-CBC", Password.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
        return Encoding.ASCII.GetBytes(text.ToString());
    }

    public static byte[] Pfx(X509Certificate2 cert) => cert.Export(X509ContentType.Pfx, Password);

    public static bool TrustedByCa(X509Certificate certificate)
    {
        using var chain = new X509Chain();
        // Only Ca is trusted as a root, and revocation checking is off because the generated
        // certificates carry no revocation information.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(Ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(new X509Certificate2(certificate));
    }

    public static int FreePort()
    {
        // Binding to port 0 lets the system choose a free port; the listener is then stopped so
        // that a server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static List<string> Logged(Action action)
    {
        var lines = new List<string>();
        Logger.LogHandler handler = entry => lines.Add(entry.GetMessage());
        Logger.AddHandler(handler);
        // The handler is removed in finally, so a throwing action does not leave it attached to
        // Logger.
        try { action(); } finally { Logger.RemoveHandler(handler); }
        return lines;
    }

    // Listen starts its listener on a thread of its own, so a connection made at once may come too early.
    public static Stream Open(ValreTix.Security.ITlsClientSecurity client, int port)
    {
        // Each refused connect sleeps 100 ms; on the 50th attempt the filter is false, so that
        // SocketException reaches the caller.
        for (int attempt = 1; ; attempt++)
        {
            try { return client.OpenStream("127.0.0.1", port); }
            catch (SocketException) when (attempt < 50) { System.Threading.Thread.Sleep(100); }
        }
    }

    // Runs a client's exchange behind a client that stays silent and one that sends no TLS; neither may hold it up.
    public static T AfterStrayClients<T>(int port, Func<T> exchange)
    {
        // The silent client uses the same retry loop and stays open for the whole exchange.
        TcpClient silent = null;
        for (int attempt = 1; silent == null; attempt++)
        {
            try { silent = new TcpClient("127.0.0.1", port); }
            catch (SocketException) when (attempt < 50) { System.Threading.Thread.Sleep(100); }
        }
        using (silent)
        {
            // This client sends plain HTTP instead of a TLS handshake and then closes.
            using (var noTls = new TcpClient("127.0.0.1", port))
                noTls.GetStream().Write(Encoding.ASCII.GetBytes("GET / HTTP/1.0\r\n\r\n"));
            var task = System.Threading.Tasks.Task.Run(exchange);
            // The exchange must finish within 10 seconds while the silent connection is still
            // open.
            Assert.True(task.Wait(10000), "a stray client held up the next");
            return task.Result;
        }
    }

    public static string SendLine(Stream stream, string line)
    {
        new StreamWriter(stream) { AutoFlush = true }.WriteLine(line);
        return new StreamReader(stream).ReadLine();
    }

    public static void EchoLine(ValreTix.Security.EventArguments.OnConnectArgs args)
    {
        // Echoes one line per connection, and then the handler returns.
        new StreamWriter(args.Stream) { AutoFlush = true }.WriteLine(new StreamReader(args.Stream).ReadLine());
    }
}
