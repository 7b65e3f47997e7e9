/*
 * Accepts TCP clients on a background thread and runs a BouncyCastle TLS server handshake for each
 * one on the thread pool. Listen starts ServerMethod, which accepts sockets in an endless loop and
 * passes each one to Connect. On success, OnConnect receives both the socket and the encrypted
 * stream. If the handshake throws an IOException, the socket is closed and the client is dropped.
 */
using ValreTix.Security.EventArguments;
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Crypto.Tls;
using ValreTix.Security.Enums;
using ValreTix.Security.Delegates;

namespace ValreTix.Security
{
	public class TlsServerBouncyCastle: TlsBouncyCastle, ITlsServerSecurity
	{
        public event OnConnectDelegate OnConnect;


        public System.IO.Stream Connect(System.IO.Stream OuterStream)
		{
			TlsServerProtocol ServerTlsHandler = new TlsServerProtocol(OuterStream, new Org.BouncyCastle.Security.SecureRandom(new CryptoApiRandomGenerator()));
			TlsServerAuthentication TlsServer = new TlsServerAuthentication(this);
            // Accept blocks until the server handshake finishes.
            ServerTlsHandler.Accept(TlsServer);
			return ServerTlsHandler.Stream;
		}

        public void Listen(IPAddress Address, int Port)
		{
			TcpListener Listener = new TcpListener(Address, Port);
			Thread ServerThread = new Thread(ServerMethod);
			// As a background thread, the accept loop does not keep the process alive.
			ServerThread.IsBackground = true;
			ServerThread.Start(Listener);
		}

		private void ServerMethod(Object listener)
		{
			TcpListener Listener = listener as TcpListener;
			Listener.Start();
			while (true)
			{
				Socket Socket = Listener.AcceptSocket();
				// Each handshake runs on the pool, so a slow client does not stall accepting
				// others.
				ThreadPool.QueueUserWorkItem(delegate
				{
					System.IO.Stream Stream;
					try
					{
						Stream = Connect(new NetworkStream(Socket));
					}
					catch (System.IO.IOException)
					{
						Socket.Close();
						return;
					}
					if (OnConnect != null)
					{
						OnConnectArgs Parameters = new OnConnectArgs();
						Parameters.Socket = Socket;
						Parameters.Stream = Stream;
						OnConnect(Parameters);
					}
				});
			}
		}
	}
}
