using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;

namespace Mivavia.Archive
{
    /// <summary>
    /// Writes and reads gzip-compressed tar archives.
    /// </summary>
    public class Tgz
    {
        /// <summary>
        /// Writes target as a tar.gz; files maps each entry name to the path of its source file.
        /// </summary>
        public static void Compress(string target, Dictionary<string, string> files)
        {
            using var fileStream = File.Create(target);
            using var gzip = new GZipStream(fileStream, CompressionLevel.Optimal);
            using var writer = new TarWriter(gzip);
            foreach (var file in files)
            {
                writer.WriteEntry(file.Value, file.Key);
            }
        }

        /// <summary>
        /// Unpacks a tar.gz stream into an existing folder.
        /// </summary>
        public static void Extract(Stream source, string targetFolder)
        {
            using var gzip = new GZipStream(source, CompressionMode.Decompress, true);
            TarFile.ExtractToDirectory(gzip, targetFolder, true);
        }
    }
}
