/*
 * Adds CRLF-terminated line reading and fixed-count character reading on top of BinaryReader's
 * character decoding.
 */
using System.IO;
using System.Text;

class HttpLineReader : BinaryReader {
    public HttpLineReader(Stream input) : base(input)
    {

    }

    /// <summary>
    /// Returns the characters before the first CR LF pair and drops the pair; a lone CR is kept. At
    /// end of stream the text read so far is returned, but an empty stream throws from the first
    /// ReadChar.
    /// </summary>
    public string ReadLine()
    {
        string line;
        StringBuilder builder = new StringBuilder();
        char previous= ReadChar();
        while (true)
        {
            try
            {
                char current = ReadChar();
                if (previous == 13 && current == 10)
                {
                    line= builder.ToString();
                    break;
                }
                else
                {
                    builder.Append(previous);
                    previous = current;
                }
            }
            catch (EndOfStreamException)
            {
                builder.Append(previous);
                line = builder.ToString();
                break;
            }
        }
        return line;
    }

    public void ReadBlock(char[] target, int index, int count)
    {
        for (int i = index; i < index + count; i++)
        {
            target[i] = ReadChar();
        }
    }
}
