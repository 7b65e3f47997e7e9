/*
 * Opens TCP connections and wraps them in a TLS client session run by BouncyCastle. OpenStream
 * connects an IPv4 socket and passes the NetworkStream to TlsStream, closing the socket if the
 * handshake throws. TlsStream builds a ConfiguredTlsClient from this instance and the address,
 * then completes the handshake before returning the encrypted stream. The cipher suite is a
 * settable list that starts with nine entries.
 */
using ValreTix.Security;
using ValreTix.Security.EventArguments;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;
using ValreTix.Security.Enums;
using System.Collections.Generic;
using System.Net.Sockets;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Crypto.Prng;
using System.IO;
using TlsCipher = ValreTix.Security.Enums.TlsCipher;

namespace ValreTix.Security
{
	/// <summary>
	/// This client allows manipulation of BouncyCastle level settings.
	/// </summary>
	public class TlsClientBouncyCastle: TlsBouncyCastle, ITlsClientSecurity
	{
		/// <summary>
		/// The default list is every pairing of 3DES, AES-128 and AES-256 CBC with SHA against RSA,
		/// DHE-DSS and DHE-RSA key exchange.
		/// </summary>
		private List<TlsCipher> _TlsCipherSuite = new List<TlsCipher>(new TlsCipher[] { TlsCipher.TLS_RSA_WITH_3DES_EDE_CBC_SHA, TlsCipher.TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA, TlsCipher.TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA, TlsCipher.TLS_RSA_WITH_AES_128_CBC_SHA, TlsCipher.TLS_DHE_DSS_WITH_AES_128_CBC_SHA, TlsCipher.TLS_DHE_RSA_WITH_AES_128_CBC_SHA, TlsCipher.TLS_RSA_WITH_AES_256_CBC_SHA, TlsCipher.TLS_DHE_DSS_WITH_AES_256_CBC_SHA, TlsCipher.TLS_DHE_RSA_WITH_AES_256_CBC_SHA });

		/// <summary>
		/// The SOAP http layer.
		/// </summary>
		public HttpProvider? HttpProvider { get { return Enums.HttpProvider.SolmeRa; } }

		/// <summary>
		/// Wraps the outer stream in a TLS connection.
		/// </summary>
		public System.IO.Stream TlsStream(string Address, System.IO.Stream OuterStream)
		{
			ConfiguredTlsClient TlsClient = new ConfiguredTlsClient(this, Address);
			// A fresh SecureRandom seeded from the CryptoAPI generator is made for each
			// connection.
			TlsProtocolHandler TlsProtocolHandler = new TlsProtocolHandler(OuterStream, new Org.BouncyCastle.Security.SecureRandom(new CryptoApiRandomGenerator()));
			// Connect runs the whole handshake and blocks until it ends, and failures surface here
			// as exceptions. OpenStream relies on this to close its socket.
			TlsProtocolHandler.Connect(TlsClient);
			return TlsProtocolHandler.Stream;
		}

		/// <summary>
		/// Allows control of the cipher suite.
		/// </summary>
		public List<TlsCipher> TlsCipherSuite { get { return _TlsCipherSuite; } set { _TlsCipherSuite = value; } }

		public System.IO.Stream OpenStream(string Address, int Port)
		{
			// Only IPv4 sockets are created, so Address must resolve to an IPv4 endpoint.
			Socket Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Socket.Connect(Address, Port);
			System.IO.Stream Stream = new NetworkStream(Socket);
			try
			{
				return TlsStream(Address, Stream);
			}
			catch
			{
				Socket.Close();
				throw;
			}
		}        
		/// <summary>
		/// The hooks are empty but virtual, so subclasses can override them to adjust credentials
		/// or bindings.
		/// </summary>
		public virtual void ModifyCredentials(ModifyCredentialArgs args)
		{
		}

		public virtual void ModifyBindings(ModifyBindingsArgs args)
		{
		}
	}
}
