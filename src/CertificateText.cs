/*
 * Renders certificate data as indented plain text, one block per certificate giving subject,
 * issuer and validity range. A chain is rendered by joining its certificates' blocks in list
 * order, so an empty chain gives an empty string.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.OpenSsl;

static class CertificateText
{
    public static string DescribeCertificate(X509CertificateStructure cert)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Certificate:");
        sb.AppendLine("  Subject: " + cert.Subject);
        sb.AppendLine("  Issuer : " + cert.Issuer);
        sb.AppendLine("  Valid : " + cert.StartDate + " to " + cert.EndDate);
        return sb.ToString();
    }

    public static string DescribeCertificateChain(Certificate cert)
    {
        StringBuilder sb = new StringBuilder();
        var certs = cert.GetCertificateList();
        foreach (X509CertificateStructure chCert in certs)
        {
            sb.Append(DescribeCertificate(chCert));
        }

        return sb.ToString();
    }

    #region Nested Types

    /// <summary>
    /// Keeps its own copy of the password and hands out a fresh copy on each request, so neither
    /// the caller's array nor a returned array can alter the stored one.
    /// </summary>
    internal class PasswordFinder : IPasswordFinder
    {
        private readonly char[] password;

        public PasswordFinder(char[] Password)
        {
            password = (char[]) Password.Clone();
        }

        public char[] GetPassword()
        {
            return (char[]) password.Clone();
        }
    }

    #endregion

}
