/*
 * Two static helpers: one enables TLS 1.0, 1.1 and 1.2 for ServicePointManager connections; the
 * other extracts a zip into a folder and overwrites existing files.
 */
using System.IO;
using System.IO.Compression;
using System.Net;

namespace App.Helpers
{
    public static class OldTlsHelper
    {
        public static void SetOldTls()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }

    public static class ZipHelper
    {
        public static void UnzipPackages(string zipPath, string folder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(folder, entry.FullName);
                    // Creating the parent folder first lets nested entries such as Plugin/a.dll
                    // extract even when the archive has no separate folder entry.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Directory entries have an empty Name because their FullName ends in a slash,
                    // so for them only the folder is created.
                    if (entry.Name != "")
                        entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
