/*
 * Tests TlsServerBouncyCastle against TlsClientBouncyCastle: Listen with an echo handler and its
 * logged cipher suites, the handshake through Connect for each RSA and DHE-RSA suite and for a
 * PFX-loaded server, and a client refusing untrusted or misnamed servers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AlertDescription = Org.BouncyCastle.Crypto.Tls.AlertDescription;
using TlsFatalAlert = Org.BouncyCastle.Crypto.Tls.TlsFatalAlert;
using ValreTix.Security;
using ValreTix.Security.Enums;
using Xunit;
using static TestSupport;

public class TlsServerBouncyCastleTests
{
    static TlsServerBouncyCastle PemServer()
    {
        var server = new TlsServerBouncyCastle();
        // The server uses the PEM certificate and its unencrypted key, so no password is passed.
        server.SetCertificateFromByteArray(Pem(Server), KeyPem(Server), null);
        return server;
    }

    static TlsClientBouncyCastle Client(params byte[][] roots)
    {
        var client = new TlsClientBouncyCastle();
        foreach (byte[] root in roots)
            client.AddTrustedRoot(root);
        return client;
    }

    // Runs the server's handshake through Connect on one end of a loopback connection.
    static void Handshake(TlsServerBouncyCastle server, TlsClientBouncyCastle client)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Connect runs on its own task because both ends of the handshake block until the other
        // answers.
        Task<Stream> serverSide = Task.Run(() => server.Connect(new NetworkStream(listener.AcceptSocket())));
        try
        {
            Stream stream = client.OpenStream("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // A one-byte round trip proves that both sides finished the handshake; Result waits
            // for the server side.
            stream.WriteByte(42);
            Assert.Equal(42, serverSide.Result.ReadByte());
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void ListenAnswersALineOverTls()
    {
        var server = PemServer();
        server.OnConnect += EchoLine;
        int port = FreePort();
        server.Listen(IPAddress.Loopback, port);

        var lines = Logged(() => Assert.Equal("hello", SendLine(AfterStrayClients(port, () => Open(Client(Pem(Ca)), port)), "hello")));
        // The first suite the client offers, and the one the server selects, is 3DES.
        Assert.Equal("TLS_RSA_WITH_3DES_EDE_CBC_SHA", lines[lines.IndexOf("Offered Cipher Suites:") + 1]);
        Assert.Contains("Selected Cipher Suite=TLS_RSA_WITH_3DES_EDE_CBC_SHA", lines);
        Assert.Contains("Subject: CN=localhost", lines[lines.IndexOf("Certificate Chain received:") + 1]);
    }

    [Fact]
    public void EveryRsaSuiteAndThePfxLoaderServe()
    {
        // The suite is picked by the prefix of its enum name.
        foreach (TlsCipher suite in Enum.GetValues<TlsCipher>().Where(s => s.ToString().StartsWith("TLS_RSA_") || s.ToString().StartsWith("TLS_DHE_RSA_")))
        {
            var client = Client(Pem(Ca));
            // Offering a single suite makes the server use that suite.
            client.TlsCipherSuite = new List<TlsCipher> { suite };
            Handshake(PemServer(), client);
        }
        var pfxServer = new TlsServerBouncyCastle();
        pfxServer.LoadFromPfx(Pfx(Server), Password);
        Handshake(pfxServer, Client(Pem(Ca)));
    }

    [Fact]
    public void ClientRefusesUntrustedOrMisnamedServers()
    {
        Assert.Equal("Must have at least one trusted root", Assert.ThrowsAny<Exception>(() => Handshake(PemServer(), Client())).InnerException.Message);
        // Trusting only OtherCa makes validation of the server's certificate path fail.
        Assert.IsType<Org.BouncyCastle.Pkix.PkixCertPathValidatorException>(Assert.ThrowsAny<Exception>(() => Handshake(PemServer(), Client(Pem(OtherCa)))).InnerException);

        var client = Client(Pem(Ca));
        client.CheckHostName = true;
        client.RemoteHostName = "example.test";
        // With host name checking on, a name that does not match CN=localhost ends in an
        // unrecognized_name alert; the same client then succeeds with localhost.
        Assert.Equal(AlertDescription.unrecognized_name, Assert.Throws<TlsFatalAlert>(() => Handshake(PemServer(), client)).AlertDescription);
        client.RemoteHostName = "localhost";
        Handshake(PemServer(), client);
    }
}
