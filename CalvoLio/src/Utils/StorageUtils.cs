using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CalvoLio.Utils
{
    /// <summary>
    /// Paths under the user's local application data folder (on Linux it follows XDG_DATA_HOME).
    /// </summary>
    public static class StorageUtils
    {
        public static string GetLocalApplicationStoragePath()
        {
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvoLio")).FullName;
        }

        public static string GetLocalApplicationDatabasePath()
        {
            return Path.Combine(GetLocalApplicationStoragePath(), "calvolio.db");
        }

        public static string GetLocalUpdatePath(string fileName)
        {
            return Path.Combine(Directory.CreateDirectory(Path.Combine(GetLocalApplicationStoragePath(), "Updates")).FullName, fileName);
        }

        /// <summary>
        /// One file per URL in the image cache, named by the URL's MD5.
        /// </summary>
        public static string GetCachedImagePath(string url)
        {
            string folder = Directory.CreateDirectory(Path.Combine(GetLocalApplicationStoragePath(), "ImageCache")).FullName;
            return Path.Combine(folder, Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant());
        }

        public static string GetFileMD5(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
            }
        }

        /// <summary>
        /// The root of the file's drive or volume (e.g. "D:\"), or null when the path has none.
        /// </summary>
        public static DirectoryInfo GetRootDirectory(FileInfo file)
        {
            return file.Directory?.Root;
        }
    }
}
