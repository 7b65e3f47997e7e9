/*
 * Holds a socket and a stream as two independent settable properties, which neither setter checks
 * or links.
 */
using System.IO;
using System.Net.Sockets;

namespace ValreTix.Security.EventArguments
{
    public class OnConnectArgs
    {
        private Socket _socket;
        private Stream _stream;

        public Socket Socket
        {
            get { return _socket; }
            set { _socket = value; }
        }

        public Stream Stream
        {
            get { return _stream; }
            set { _stream = value; }
        }
    }
}
