/*
 * Wraps another stream, passes every call through, and hex-dumps each buffer that is read or
 * written to the logger. Each instance takes a distinct number from a shared counter, and that
 * number is used in the log prefix unless a label has been set with SetLabel.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

class LoggingStream : Stream {
    private Stream inner;
    private static int instanceCounter = 0;
    internal int instanceId;
    private string label;

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public LoggingStream(Stream baseStream)
    {
        inner = baseStream;
        // Interlocked keeps the numbering unique when streams are created on several threads.
        instanceId = Interlocked.Increment(ref instanceCounter);
    }

    public override bool CanRead { get { return inner.CanRead; } }
	public override bool CanSeek { get { return inner.CanSeek; } }
	public override bool CanWrite { get { return inner.CanWrite; } }
	public override void Flush() { inner.Flush(); }
	public override long Length { get { return inner.Length; } }
	public override long Position { get { return inner.Position; } set { inner.Position = value; } }

	public int GetInstanceId()
	{
		if (inner == null) return 0; else return instanceId;
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		// The copy holds only the bytes actually read, so a read that returns 0 logs "No Data".
		int read = inner.Read(buffer, offset, count);
        byte[] copy = new byte[read];
        Array.Copy(buffer, offset, copy, 0, read);

        if (!string.IsNullOrEmpty(GetLabel()))
        {
            LogBytes(GetLabel(), copy, read);
        }
        else
        {
            LogBytes("Association (" + GetInstanceId().ToString() + ") IN : ", copy, read);
        }
        return read;
	}

    /// <summary>
    /// Logs before forwarding, so the data shows in the log even if the inner write throws.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
        byte[] copy = new byte[count];
        Array.Copy(buffer, offset, copy, 0, count);

        if (!string.IsNullOrEmpty(GetLabel()))
        {
            LogBytes(GetLabel(), copy, count);
        }
        else
        {
            LogBytes("Association (" + GetInstanceId().ToString() + ") OUT: ", copy, count);
        }
        inner.Write(buffer, offset, count);
    }

	public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
	public override void SetLength(long value) { inner.SetLength(value); }

    /// <summary>
    /// Writes 16 bytes per log line as two-digit hex after the prefix, followed by the same bytes
    /// as ASCII text; 20 bytes give one line of 16 and one line of 4.
    /// </summary>
    public void LogBytes(string prefix, byte[] data, int length)
    {
        if (data == null || data.Length == 0)
        {
            Logger.Write("No Data");
            return;
        }
        StringBuilder hex = new StringBuilder();
        hex.EnsureCapacity(64);
        StringBuilder text = new StringBuilder();
        text.EnsureCapacity(64);
        for (int index = 0; index < length; index++)
        {
            if (index % 16 == 0)
            {
                if (index > 0)
                {
                    Logger.Write(hex.ToString() + " " + text.ToString());
                }
                hex.Length = 0;
                hex.Append(prefix);
                text.Remove(0, text.Length);
            }
            hex.Append(data[index].ToString("X2")).Append(" ");
            // Bytes above 127 appear as '?' in the text column.
            text.Append(Encoding.ASCII.GetString(data, index, 1));
        }
        Logger.Write(hex.ToString() + " " + text.ToString());
    }
}
