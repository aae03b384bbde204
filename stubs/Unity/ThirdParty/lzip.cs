// Stand-in for the lzip native zip plugin, over System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

public static class lzip
{
    /// <summary>Extracts a zip file into a folder: 1 on success, -1 when the archive cannot be read, -2 when it cannot be written.</summary>
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer, int[] proc)
    {
        try
        {
            Directory.CreateDirectory(outPath);
            using (var archive = ZipFile.OpenRead(zipArchive))
            {
                archive.ExtractToDirectory(outPath, true);
                if (progress != null && progress.Length > 0) progress[0] = archive.Entries.Count;
            }
            return 1;
        }
        catch (InvalidDataException) { return -1; }
        catch (IOException) { return -2; }
    }
}
