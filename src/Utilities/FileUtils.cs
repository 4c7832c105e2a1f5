/*
 * Reads or replaces a whole text file through File; a missing folder makes either call throw.
 */
using System.IO;

namespace Utilities
{
    public static class FileUtils
    {
        public static string ReadFile(string file)
        {
            return File.ReadAllText(file);
        }

        public static void WriteInFile(string file, string content)
        {
            File.WriteAllText(file, content);
        }
    }
}
