/*
 * Reads server replies line by line with its own line-break rule. Only a bare LF ends a line, CR
 * characters are dropped, and the end of the stream returns the text read so far.
 */
using System.IO;
using System.Text;

namespace Obdevo.tcp
{
    public class ObdevoStreamReader : StreamReader
    {
        public ObdevoStreamReader(Stream stream, Encoding encoding) : base(stream, encoding)
        {
        }

        /// <summary>
        /// Once a CR is seen, the next LF is swallowed instead of ending the line, so "A\r\nB\n"
        /// returns "AB". At end of stream this returns "" rather than null.
        /// </summary>
        public override string ReadLine()
        {
            StringBuilder myStringBuilder = new StringBuilder();
            int currentChar = 0;
            bool cr = false;

            do
            {
                currentChar = Read();

                if (currentChar == -1)
                {
                    break;
                }
                if (currentChar == '\n')
                {
                    if (cr) // LF after CR
                    {
                        cr = false;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }

                if (currentChar == '\r')
                {
                    cr = true;
                    continue;
                }
                myStringBuilder.Append((char)currentChar);
            } while (currentChar != -1);
            return myStringBuilder.ToString();
        }
    }
}
