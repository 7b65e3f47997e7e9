/*
 * Gives a plain, unencrypted transport behind the same interface as the TLS clients. OpenStream
 * connects an IPv4 TCP socket, and TlsStream hands the NetworkStream back untouched. CheckCRL,
 * CheckHostName and HttpProvider are only stored here, and the credential and binding hooks do
 * nothing.
 */
using ValreTix.Security.Enums;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace ValreTix.Security
{
	/// <summary>
	/// This security layer doesn't encrypt anything.
	/// </summary>
	public class TlsClientNone: ITlsClientSecurity
	{
		private bool _CheckCRL;
		private HttpProvider? _HttpProvider;
		private bool _CheckHostName;
		public bool CheckCRL { get { return _CheckCRL; } set { _CheckCRL = value; } }
		public HttpProvider? HttpProvider { get { return _HttpProvider; } set { _HttpProvider = value; } }
		public bool CheckHostName { get { return _CheckHostName; } set { _CheckHostName = value; } }

		/// <summary>
		/// Returns the outer stream unchanged.
		/// </summary>
		public System.IO.Stream TlsStream(string Address, System.IO.Stream OuterStream)
		{
			// No handshake takes place, and Address is ignored.
			return OuterStream;
		}

        public System.IO.Stream OpenStream(string Address, int Port)
        {
            Socket Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Socket.Connect(Address, Port);
            System.IO.Stream Stream = new NetworkStream(Socket);
            // The caller receives the raw NetworkStream wrapping the connected socket.
            return TlsStream(Address, Stream);
        }

		public void ModifyCredentials(ValreTix.Security.EventArguments.ModifyCredentialArgs args)
		{
		}

		public void ModifyBindings(ValreTix.Security.EventArguments.ModifyBindingsArgs args)
		{
		}



	}
}
