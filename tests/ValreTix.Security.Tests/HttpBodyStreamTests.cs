/*
 * Checks that an HTTP response fed through HttpLineReader into HttpBodyStream yields only its
 * body, for both Content-Length and chunked framing, and prefixes it with the Content-Type header
 * line when asked. ReadBody drains the stream into memory, and the tests compare the text it gets
 * or the exception it raises.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public class HttpBodyStreamTests
{
    static string ReadBody(string response, bool withContentType)
    {
        var body = new HttpBodyStream(new HttpLineReader(new MemoryStream(Encoding.ASCII.GetBytes(response))), withContentType);
        var result = new MemoryStream();
        // Five-byte reads make each body span several Read calls; for example, the 12-byte sized
        // body comes back as 5, 5 and 2 bytes, then 0.
        var buffer = new byte[5];
        int read;
        while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
            result.Write(buffer, 0, read);
        return Encoding.ASCII.GetString(result.ToArray());
    }

    const string Sized = "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: 12\r\n\r\nhello, world";
    /// <summary>
    /// The chunk sizes are hex, as chunked encoding requires: 7 covers "hello, ", a (10) covers
    /// "chunked!!!", and the 0 chunk ends the body.
    /// </summary>
    const string Chunked = "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nTransfer-Encoding: chunked\r\n\r\n7\r\nhello, \r\na\r\nchunked!!!\r\n0\r\n\r\n";

    [Fact]
    public void ReadsContentLengthAndChunkedBodies()
    {
        Assert.Equal("hello, world", ReadBody(Sized, false));
        Assert.Equal("hello, chunked!!!", ReadBody(Chunked, false));
        // Both bodies are already lower case, so lowercasing the whole response only changes the
        // header names and values, which must still be recognised.
        Assert.Equal("hello, world", ReadBody(Sized.ToLowerInvariant(), false));
        Assert.Equal("hello, chunked!!!", ReadBody(Chunked.ToLowerInvariant(), false));
    }

    [Fact]
    public void WithContentTypePutsTheContentTypeBeforeTheBody()
    {
        // With the flag set, the output is the Content-Type line and a blank line, followed by the
        // decoded body.
        Assert.Equal("Content-Type: text/xml\r\n\r\nhello, world", ReadBody(Sized, true));
        Assert.Equal("Content-Type: text/xml\r\n\r\nhello, chunked!!!", ReadBody(Chunked, true));
    }

    [Fact]
    public void ThrowsOnMalformedHeaderOrUnclearLength()
    {
        Assert.Equal("http header malformed", Assert.Throws<Exception>(() => ReadBody("HTTP/1.1 200 OK\r\nbroken\r\n\r\n", false)).Message);
        // A response with neither Content-Length nor Transfer-Encoding has no length the stream
        // can use.
        Assert.Equal("http length unclear", Assert.Throws<Exception>(() => ReadBody("HTTP/1.1 200 OK\r\nServer: x\r\n\r\nbody", false)).Message);
        // The header claims 20 bytes but only 9 follow, so reading runs off the end of the data.
        Assert.Throws<EndOfStreamException>(() => ReadBody("HTTP/1.1 200 OK\r\nContent-Length: 20\r\n\r\ncut short", false));
    }
}
