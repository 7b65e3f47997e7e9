using System.Net.Security;
using ValreTix.Security.Enums;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Net.Sockets;
using ValreTix.Security.EventArguments;

namespace ValreTix.Security
{
	/// <summary>
	/// Can only be used on Windows OS.
	/// </summary>
	public class TlsClientWindows : ITlsClientSecurity
	{
		private bool _CheckCRL = false;
		public bool CheckCRL { get { return _CheckCRL; } set { _CheckCRL = value; } }

		private bool _CheckHostName = false;
		public bool CheckHostName { get { return _CheckHostName; } set { _CheckHostName = value; } }

		private HttpProvider? _HttpProvider;
		public HttpProvider? HttpProvider { get { return _HttpProvider; } set { _HttpProvider = value; } }

		private List<SslPolicyErrors> _IgnoredSslPolicyErrors = new List<SslPolicyErrors>(new SslPolicyErrors[] { SslPolicyErrors.RemoteCertificateNameMismatch });

		private X509Certificate2 _Certificate = null;
		private RemoteCertificateValidationCallback _ValidateServerCertificate;

		public TlsClientWindows()
		{
			// Both constructors leave the callback null, so SslStream falls back to its default
			// server certificate validation.
			this.ValidateServerCertificate = null;
			this.Certificate = null;
		}

		public TlsClientWindows(X509Certificate2 Certificate)
		{
			this.ValidateServerCertificate = null;
			this.Certificate = Certificate;
		}

		/// <summary>
		/// Lists the SSL policy errors to be ignored; SslPolicyErrors.RemoteCertificateNameMismatch is the default.
		/// </summary>
		public List<SslPolicyErrors> IgnoredSslPolicyErrors { get { return _IgnoredSslPolicyErrors; } set { _IgnoredSslPolicyErrors = value; } }

		/// <summary>
		/// This X509 certificate is optional, but if client side certificates are required, then supply this certificate.
		/// </summary>
		public X509Certificate2 Certificate { get { return _Certificate; } set { _Certificate = value; } }

		public RemoteCertificateValidationCallback ValidateServerCertificate { get { return _ValidateServerCertificate; } set { _ValidateServerCertificate = value; } }

		/// <summary>
		/// Uses the .NET Windows Secure Channel library to provide a TLS connection, wrapping the outer stream.
		/// </summary>
		public System.IO.Stream TlsStream(string Address, System.IO.Stream OuterStream)
		{
			// Passing false for leaveInnerStreamOpen means disposing the SslStream also disposes
			// OuterStream.
			System.Net.Security.SslStream SSL = new System.Net.Security.SslStream(OuterStream, false, ValidateServerCertificate);
			System.Security.Cryptography.X509Certificates.X509CertificateCollection Certificates;
			// An empty collection means no client certificate is offered.
			if (Certificate == null)
				Certificates = new X509Certificate2Collection();
			else
				Certificates = new X509Certificate2Collection(Certificate);
			// Address is the target host name the server certificate is matched against.
			// SslProtocols.None lets the operating system pick the protocol version. CheckCRL
			// switches certificate revocation checking.
			SSL.AuthenticateAsClient(Address, Certificates, SslProtocols.None, CheckCRL);
			return SSL;
		}

		public System.IO.Stream OpenStream(string Address, int Port)
		{
			// InterNetwork limits this socket to IPv4.
			Socket Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Socket.Connect(Address, Port);
			System.IO.Stream Stream = new NetworkStream(Socket);
			try
			{
				return TlsStream(Address, Stream);
			}
			catch
			{
				// Closes the connected socket before rethrowing a handshake failure.
				Socket.Close();
				throw;
			}
		}

		public virtual void ModifyCredentials(ModifyCredentialArgs args)
		{
		}

		public virtual void ModifyBindings(ModifyBindingsArgs args)
		{
		}
	}
}
