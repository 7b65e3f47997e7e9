using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ValreTix.Security;

if (args.Length < 5)
{
    Console.WriteLine("usage: TlsEcho <port> <server-cert.pem> <server-key.pem> <ca.pem> <text>");
    return 1;
}
int port = int.Parse(args[0]);

// A BouncyCastle TLS server on 127.0.0.1 that writes back each line it reads.
var server = new TlsServerBouncyCastle();
server.SetCertificateFromByteArray(File.ReadAllBytes(args[1]), File.ReadAllBytes(args[2]), null);
server.OnConnect += connection =>
{
    var reader = new StreamReader(connection.Stream);
    var writer = new StreamWriter(connection.Stream) { AutoFlush = true };
    string line;
    while ((line = reader.ReadLine()) != null)
        writer.WriteLine(line);
};
server.Listen(IPAddress.Loopback, port);

// A BouncyCastle TLS client that trusts the CA and checks the server's name.
var client = new TlsClientBouncyCastle();
client.AddTrustedRoot(File.ReadAllBytes(args[3]));
client.CheckHostName = true;
client.RemoteHostName = "localhost";
Stream stream = null;
for (int attempt = 1; stream == null; attempt++)
{
    // Listen starts its listener on a thread of its own, so the first try may come too early.
    try { stream = client.OpenStream("127.0.0.1", port); }
    catch (SocketException) when (attempt < 50) { Thread.Sleep(100); }
}
new StreamWriter(stream) { AutoFlush = true }.WriteLine(args[4]);
Console.WriteLine(new StreamReader(stream).ReadLine());
return 0;
