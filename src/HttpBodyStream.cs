/*
 * Reads one HTTP message from a line reader and yields only its body as a forward-only stream,
 * decoding chunked transfer encoding or following Content-Length. Read drives a small state
 * machine: the first call parses the status line and headers, then each state fills the caller's
 * buffer until the request is met or the body ends. When the stream is built with the content-type
 * option, a "Content-Type: ...\r\n\r\n" block taken from the headers comes before the body. Bytes
 * waiting to be handed out sit in a single pending buffer that SetPending replaces and CopyPending
 * drains.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

class HttpBodyStream : Stream {
    private enum BodyState
    {
        Headers, Chunked, Raw, Trailer, Multipart, Unused, Finished
    }
    /// <summary>
    /// This starts at Headers, the enum's first value, so the first Read parses the message head.
    /// </summary>
    BodyState state;
    byte[] pending;
    int pendingLength, pendingPosition;
    /// <summary>
    /// This holds the bytes of a Content-Length body still to be read.
    /// </summary>
    int remaining;
    bool includeContentType;
    HttpLineReader reader;

    public HttpBodyStream(HttpLineReader lineReader, bool withContentType)
    {
        reader = lineReader;
        includeContentType = withContentType;
    }

    void SetPending(byte[] data) 
    {
        pendingLength = data.Length;
        pendingPosition = 0;
        pending = data;
    }

    /// <summary>
    /// Reads up to size bytes in blocks of at most 4096; a stream that ends early yields a shorter
    /// array instead of an error.
    /// </summary>
    byte[] ReadChunk(int size)
    {
        MemoryStream chunk = new MemoryStream();
        byte[] block = new byte[Math.Min(size, 4096)];
        while (size > 0)
        {
            int read = reader.Read(block, 0, Math.Min(size, block.Length));
            if (read == 0)
            {
                break;
            }
            chunk.Write(block, 0, read);
            size -= read;
        }
        return chunk.ToArray();
    }

    void CopyPending(byte[] target, ref int offset, ref int count) 
    {
            // Copies as much pending data as fits and advances offset and count for the caller;
            // with nothing pending, length is zero and nothing is copied.
            int length = Math.Min(count, pendingLength - pendingPosition);

            while (length > 0)
            {
                Array.Copy(pending, pendingPosition, target, offset, length);
                pendingPosition += length;
                offset = offset + length;
                count = count - length;
                length = Math.Min(count, pendingLength - pendingPosition);
            }
        }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int requested = count;
        while (count > 0) {
            switch (state) {
            case BodyState.Headers:
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Discards the status line before the header lines are read.
                reader.ReadLine();
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == "")
                    {
                        break;
                    }
                    int colon = line.IndexOf(':');
                    if (colon < 0)
                    {
                        throw new Exception("http header malformed");
                    }
                    string name = line.Substring(0, colon);
                    string value = line.Substring(colon+1).Trim();
                    // Header names compare case-insensitively and repeated headers are joined, so
                    // "X: a" followed by "x: b" gives "a, b".
                    if (headers.ContainsKey(name))
                    {
                        headers[name] += ", " + value;
                    }
                    else
                    {
                        headers.Add(name, value);
                    }
                }
                if (headers.ContainsKey("Transfer-Encoding") && headers["Transfer-Encoding"] == "chunked")
                {
                    // With the content-type option, Raw first hands out the header block and then
                    // switches to Chunked; Multipart plays the same role before Trailer for
                    // Content-Length bodies.
                    state = (includeContentType ? BodyState.Raw : BodyState.Chunked);
                }
                else if (headers.ContainsKey("Content-Length"))
                {
                    remaining = Int32.Parse(headers["Content-Length"]);
                    state = (includeContentType ? BodyState.Multipart : BodyState.Trailer);
                }
                else
                {
                    throw new Exception("http length unclear");
                }
                if (state == BodyState.Multipart || state == BodyState.Raw)
                {
                    // This throws if the message has no Content-Type header.
                    string contentType = "Content-Type: " + headers["Content-Type"] + "\r\n\r\n";
                    SetPending(Encoding.ASCII.GetBytes(contentType));
                }
                break;
            case BodyState.Chunked:
                CopyPending(buffer, ref offset, ref count);
                if (count > 0)
                {
                    // Each chunk starts with its size in hex, so "1A" means 26 bytes; a size of 0
                    // marks the last chunk.
                    int chunkSize = int.Parse(reader.ReadLine(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    if (chunkSize > 0)
                    {
                        byte[] chunk = ReadChunk(chunkSize);
                        SetPending(chunk);
                        // These two reads consume the CR LF that ends the chunk data.
                        reader.Read();
                        reader.Read();
                    }
                    else
                    {
                        state = BodyState.Finished;
                    }
                }
                break;
            case BodyState.Raw:
                CopyPending(buffer, ref offset, ref count);
                if (count > 0)
                {
                    state = BodyState.Chunked;
                }
                break;
            case BodyState.Trailer:
                // Reads straight into the caller's buffer; a stream that ends before
                // Content-Length bytes arrive raises EndOfStreamException.
                if (remaining > 0)
                {
                    int length = Math.Min(count, remaining);
                    length = reader.Read(buffer, offset, length);
                    if (length == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    offset += length;
                    count -= length;
                    remaining -= length;
                }
                else
                {
                    state = BodyState.Finished;
                }
                break;
            case BodyState.Multipart:
                CopyPending(buffer, ref offset, ref count);
                if (count > 0)
                {
                    state = BodyState.Trailer;
                }
                break;
            case BodyState.Finished:
                // Returns how many bytes this call delivered, which is zero once the body has been
                // fully consumed.
                return requested-count;
            }
        }
        return requested;
    }

    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return false; } }
    public override void Flush() { throw new NotSupportedException(); }
    public override long Length { get { throw new NotSupportedException();} }
    public override long Position { get {throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException();}
    public override void SetLength(long value) { throw new NotSupportedException();}
    public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException();}
}
