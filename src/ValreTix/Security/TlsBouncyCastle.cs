/*
 * Holds the client side of a BouncyCastle TLS setup: a certificate chain with its private key, a
 * list of trusted roots, and plain settings for CRL checks, host-name checks and the remote host
 * name. Credentials come either from separate PEM byte arrays or from a PKCS#12 blob, and each
 * loader replaces both fields when it succeeds. Roots are parsed and appended one at a time, then
 * exposed as a freshly built set of trust anchors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValreTix.Security.EventArguments;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Pkix;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Certificate=Org.BouncyCastle.Crypto.Tls.Certificate;
using ISet=Org.BouncyCastle.Utilities.Collections.ISet;

namespace ValreTix.Security
{
    public class TlsBouncyCastle : ITlsBase
    {
        private bool _CheckCRL;
        private bool _CheckHostName;

        #region Public

        public TlsBouncyCastle()
        {
            TrustedRoots = new List<X509Certificate>();
        }

        public bool CheckCRL
        {
            get { return _CheckCRL; }
            set { _CheckCRL = value; }
        }

        public bool CheckHostName
        {
            get { return _CheckHostName; }
            set { _CheckHostName = value; }
        }


        private string _RemoteHostName;

        public string RemoteHostName
        {
            get { return _RemoteHostName; }
            set { _RemoteHostName = value; }
        }
        private Certificate _ClientCertificate;
        internal Certificate ClientCertificate
        {
            get { return _ClientCertificate; }
            set { _ClientCertificate = value; }
        }

        private AsymmetricKeyParameter _ClientPrivateKey;
        internal AsymmetricKeyParameter ClientPrivateKey
        {
            get { return _ClientPrivateKey; }
            set { _ClientPrivateKey = value; }
        }

        /// <summary>
        /// Reads only the first PEM object from each array and uses one password finder for both. A
        /// null or empty password passes no finder to either reader.
        /// </summary>
        public void SetCertificateFromByteArray(byte[] ClientCertificateAsArray, byte[] ClientPrivateKeyAsArray, string Password)
        {
            IPasswordFinder passwordFinder = null;

            if(!String.IsNullOrEmpty(Password))
                passwordFinder = new CertificateText.PasswordFinder(Password.ToCharArray());


            var reader = new PemReader(new StreamReader(new MemoryStream(ClientCertificateAsArray)), passwordFinder);
            var cert = (X509Certificate)reader.ReadObject();

            var readerKey = new PemReader(new StreamReader(new MemoryStream(ClientPrivateKeyAsArray)), passwordFinder);
            // The key PEM must decode to a key pair, and only its private half is kept.
            ClientPrivateKey = ((AsymmetricCipherKeyPair)readerKey.ReadObject()).Private;
            X509CertificateStructure[] certs = new X509CertificateStructure[1];
            certs[0] = cert.CertificateStructure;
            // The resulting chain holds just this one certificate, with no intermediates.
            ClientCertificate = new Certificate(certs);
        }

        public void LoadFromPfx(byte[] PfxData, string Password)
        {
            var store = new Pkcs12Store(new MemoryStream(PfxData), Password.ToCharArray());
            // Takes the first alias in the store's enumeration order that has a certificate chain.
            // It keeps that whole chain in store order along with the key under the same alias,
            // then stops. If no alias has a chain, the existing credentials stay untouched.
            foreach (string alias in store.Aliases)
            {
                X509CertificateEntry[] chain = store.GetCertificateChain(alias);
                if (chain != null)
                {
                    var certs = new X509CertificateStructure[chain.Count()];
                    for (int i = 0; i < chain.Count(); i++) certs[i] = chain[i].Certificate.CertificateStructure;
                    ClientCertificate = new Certificate(certs);
                    ClientPrivateKey = store.GetKey(alias).Key;
                    break;
                }
            }
        }

        #endregion

        #region Protected
        protected List<X509Certificate> TrustedRoots { get; set; }

        public void AddTrustedRoot(byte[] RootCertificate)
        {
            var parser = new X509CertificateParser();

            var cert = parser.ReadCertificate(RootCertificate);
            // Roots accumulate across calls in a plain list, so adding the same certificate twice
            // stores it twice.
            TrustedRoots.Add(cert);
        }


        internal ISet TrustedAnchors
        {
            get
            {
                var resSet = new Org.BouncyCastle.Utilities.Collections.HashSet();
                // A new set is built on every read, so changes to it never reach TrustedRoots.
                // Each anchor is created with null name constraints.
                foreach (var trustedRoot in TrustedRoots) resSet.Add(new TrustAnchor(trustedRoot, null));
                return resSet;
            }
        }

        #endregion


    }
}
