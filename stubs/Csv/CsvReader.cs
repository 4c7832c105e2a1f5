// Stand-in for the NuGet package Csv, which the registry does not serve: only what R01Command and
// R09Command call. Fields may be quoted; inside quotes, "" and \" each stand for one quote.
using System.Collections.Generic;
using System.Text;

namespace Csv
{
    public enum HeaderMode { HeaderAbsent }

    public class CsvOptions
    {
        public HeaderMode HeaderMode { get; set; }
        public char Separator { get; set; } = ',';
    }

    public class CsvLine
    {
        public string[] Values { get; set; }
    }

    public static class CsvReader
    {
        public static IEnumerable<CsvLine> ReadFromText(string text, CsvOptions options)
        {
            var values = new List<string>();
            var value = new StringBuilder();
            var quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted && (c == '\\' || c == '"') && i + 1 < text.Length && text[i + 1] == '"')
                {
                    value.Append('"');
                    i++;
                }
                else if (c == '"') quoted = !quoted;
                else if (quoted || (c != options.Separator && c != '\n' && c != '\r')) value.Append(c);
                else if (c != '\r')
                {
                    values.Add(value.ToString());
                    value.Clear();
                    if (c == '\n')
                    {
                        yield return new CsvLine { Values = values.ToArray() };
                        values = new List<string>();
                    }
                }
            }
            // Text ending in a newline still yields a last line with one empty value here; the Csv
            // package skips empty rows by default.
            values.Add(value.ToString());
            yield return new CsvLine { Values = values.ToArray() };
        }
    }
}
