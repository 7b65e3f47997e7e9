/*
 * Checks that LoggingStream passes bytes through to its inner stream and logs each transfer,
 * captured by Logged, as hex bytes followed by their text. Each log line holds up to sixteen bytes
 * and is prefixed with the instance id and direction, or with a label once one is set.
 */
using System.IO;
using System.Text;
using Xunit;
using static TestSupport;

public class LoggingStreamTests
{
    [Fact]
    public void WriteAndReadAreLoggedAsHexAndText()
    {
        var inner = new MemoryStream();
        var stream = new LoggingStream(inner);
        string id = stream.GetInstanceId().ToString();
        byte[] data = Encoding.ASCII.GetBytes("0123456789abcdefXYZ");

        // The 19 bytes are logged as two lines, one of 16 bytes and one of 3.
        Assert.Equal(new[] {
            "Association (" + id + ") OUT: 30 31 32 33 34 35 36 37 38 39 61 62 63 64 65 66  0123456789abcdef",
            "Association (" + id + ") OUT: 58 59 5A  XYZ" }, Logged(() => stream.Write(data, 0, data.Length)));
        Assert.Equal(data, inner.ToArray());

        // Starting at position 17 leaves only "YZ", so the first read returns 2 bytes and logs one
        // line; the next read at the end logs "No Data".
        inner.Position = 17;
        var buffer = new byte[8];
        Assert.Equal(new[] { "Association (" + id + ") IN : 59 5A  YZ" }, Logged(() => stream.Read(buffer, 0, 8)));
        Assert.Equal(new[] { "No Data" }, Logged(() => stream.Read(buffer, 0, 8)));
    }

    [Fact]
    public void LabelReplacesTheAssociationPrefix()
    {
        var stream = new LoggingStream(new MemoryStream());
        stream.SetLabel("Label: ");
        Assert.Equal(new[] { "Label: 41  A" }, Logged(() => stream.Write(new byte[] { 65 }, 0, 1)));
    }
}
