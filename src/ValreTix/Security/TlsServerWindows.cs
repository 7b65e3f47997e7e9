/*
 * Accepts TCP connections on a background thread, runs the TLS server handshake for each one on
 * the thread pool, and passes the socket and encrypted stream to OnConnect subscribers. Connect
 * reads Certificate, ClientAuthentication, CertificateValidationCallback and CheckCRL, so set them
 * before calling Listen. A connection whose handshake fails with an I/O or authentication error is
 * closed and never reported.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using ValreTix.Security.EventArguments;
using System.Threading;
using ValreTix.Security.Delegates;
using System.Net.Security;

namespace ValreTix.Security
{
    public class TlsServerWindows : ITlsServerSecurity
    {
        #region Events
        public event OnConnectDelegate OnConnect;

        private void RaiseOnConnect(OnConnectArgs e)
        {
            // When no handler is attached, nothing is raised and accepted connections go
            // unreported.
            OnConnect?.Invoke(e);
        }

        #endregion

        #region TlsServer
        public TlsServerWindows() { }

        public X509Certificate2 Certificate { get; set; }

        public bool ClientAuthentication { get; set; } = false;

        public RemoteCertificateValidationCallback CertificateValidationCallback { get; set; } = null;

        public Stream Connect(Stream OuterStream)
        {
            // Passing false means that disposing the SslStream also closes OuterStream.
            SslStream SslStream = new SslStream(OuterStream, false, this.CertificateValidationCallback);
            // SslProtocols.None lets the operating system pick the protocol version, and the last
            // argument turns on revocation checking only when CheckCRL is set.
            SslStream.AuthenticateAsServer(Certificate, this.ClientAuthentication, SslProtocols.None, this.CheckCRL);
            return SslStream;
        }

        public void Listen(IPAddress Address, int Port)
        {
            TcpListener Listener = new TcpListener(Address, Port);
            Thread ServerThread = new Thread(OnListening);
            // As a background thread, the accept loop does not keep the process alive, and Listen
            // returns at once.
            ServerThread.IsBackground = true;
            ServerThread.Start(Listener);
        }

        private void OnListening(object listener)
        {
            TcpListener Listener = listener as TcpListener;
            Listener.Start();
            while (true)
            {
                // This call blocks until a client arrives, and the handshake runs on a pool thread
                // so a slow client does not delay the next accept.
                Socket Socket = Listener.AcceptSocket();
                ThreadPool.QueueUserWorkItem(delegate
                {
                    Stream Stream;
                    try
                    {
                        Stream = Connect(new NetworkStream(Socket));
                    }
                    catch (Exception Error) when (Error is IOException || Error is AuthenticationException)
                    {
                        Socket.Close();
                        return;
                    }
                    OnConnectArgs Args = new OnConnectArgs();
                    Args.Socket = Socket;
                    Args.Stream = Stream;
                    RaiseOnConnect(Args);
                });
            }
        }

        public bool CheckCRL { get; set; } = false;
        public bool CheckHostName { get; set; } = false;
        #endregion
    }

}
