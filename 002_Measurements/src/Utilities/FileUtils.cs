using System.IO;
using System.Text;

namespace Measurements.Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// Writes the text as UTF-8 without a byte order mark; false when the file cannot be written.
        /// </summary>
        public static bool WriteAllText(string path, string contents)
        {
            try
            {
                File.WriteAllText(path, contents, new UTF8Encoding(false));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }
    }
}
