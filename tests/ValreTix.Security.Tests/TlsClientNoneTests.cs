/*
 * Checks that TlsClientNone gives a stream that carries bytes both ways without change, including
 * 0 and 255, against a raw socket accepted from a loopback listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ValreTix.Security;
using Xunit;

public class TlsClientNoneTests
{
    [Fact]
    public void OpenStreamPassesBytesUnchanged()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The accept is started before the connect, so the socket is ready once OpenStream has
        // connected.
        Task<Socket> accepted = listener.AcceptSocketAsync();
        var stream = new TlsClientNone().OpenStream("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        using Socket peer = accepted.Result;

        stream.Write(new byte[] { 1, 2, 255 }, 0, 3);
        var received = new byte[3];
        Assert.Equal(3, peer.Receive(received));
        Assert.Equal(new byte[] { 1, 2, 255 }, received);

        peer.Send(new byte[] { 7, 0 });
        var read = new byte[2];
        Assert.Equal(2, stream.Read(read, 0, 2));
        Assert.Equal(new byte[] { 7, 0 }, read);
        listener.Stop();
    }
}
