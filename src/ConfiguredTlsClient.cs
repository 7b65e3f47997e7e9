/*
 * Tailors a BouncyCastle TLS client to settings held by a parent object. The offered cipher suites
 * come from the parent's configured list, the suite the server picks is logged by name, and
 * authentication goes to a certificate authentication object built from the parent and the
 * handshake context.
 */
using ValreTix.Security;
using Org.BouncyCastle.Crypto.Tls;

class ConfiguredTlsClient : DefaultTlsClient
{
    private readonly TlsClientBouncyCastle _parent;

    #region Private
    private string _hostName;
    private bool _verbose;
    private bool _trustRoot;

    #endregion

    #region Public

    internal ConfiguredTlsClient(TlsClientBouncyCastle Parent, string HostName)
    {
        _parent = Parent;
        _hostName = HostName;
    }

    public override TlsAuthentication GetAuthentication()
    {
        return new CertificateAuthentication(_parent, mContext);
    }

    internal TlsClientContext GetContext()
    {
        return mContext;

    }

    public override int[] GetCipherSuites()
    {
        Logger.Write("Offered Cipher Suites:");
        // Every configured entry is cast to its suite code; an empty list yields an empty offer.
        var cs = new int[_parent.TlsCipherSuite.Count];
        for (int i = 0; i < _parent.TlsCipherSuite.Count; ++i)
        {
            // List order is kept, so it becomes the preference order sent to the server.
            cs[i] = (int)_parent.TlsCipherSuite[i];
            Logger.Write(_parent.TlsCipherSuite[i].ToString());
        }
        return cs;
    }

    public override void NotifySelectedCipherSuite(int selectedCipherSuite)
    {       
        // A code with no matching TlsCipher member prints as its number, since enum ToString falls
        // back to the numeric value.
        Logger.Write("Selected Cipher Suite=" + ((ValreTix.Security.Enums.TlsCipher)selectedCipherSuite).ToString());
        base.NotifySelectedCipherSuite(selectedCipherSuite);
    }

    public bool GetVerbose()
    {
        return _verbose;
    }

    public void SetVerbose(bool value)
    {
        _verbose = value;
    }

    public bool GetTrustRoot()
    {
        return _trustRoot;
    }

    public void SetTrustRoot(bool value)
    {
        _trustRoot = value;
    }
    #endregion

}
