/*
 * Brings a folder in line with an archive: an entry whose file is already there with the same
 * size and MD5 is left alone, every other entry is written.
 */
using System.IO.Compression;
using System.Security.Cryptography;

namespace PulsarNetUpdater;

public static class ZipComparer
{
    /// <summary>
    /// Reports each entry's length once it is done, so the sum of the reports reaches the sum of
    /// the entries' lengths.
    /// </summary>
    public static async Task CompareAndExtract(string zipPath, string destinationDirectory, IProgress<long> progress)
    {
        var checks = (await PulsarAppUpdateService.GetZipContentInfo(zipPath)).ToDictionary(p => p.FileName);

        using var zipArchive = ZipFile.OpenRead(zipPath);
        foreach (var entry in zipArchive.Entries)
        {
            var destinationPath = Path.Combine(destinationDirectory, entry.FullName);
            if (entry.FullName.EndsWith('/'))
            {
                Directory.CreateDirectory(destinationPath);
            }
            else if (!await IsSameFile(destinationPath, checks[entry.FullName]))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                entry.ExtractToFile(destinationPath, true);
            }
            progress.Report(entry.Length);
        }
    }

    private static async Task<bool> IsSameFile(string path, PulsarAppUpdateService.FileCheckInfo check)
    {
        if (!File.Exists(path) || new FileInfo(path).Length != check.FileLength)
            return false;

        using var stream = File.OpenRead(path);
        return await CryptoUtils.ComputeHashAsync(MD5.Create(), stream, CancellationToken.None) == check.Checksum;
    }
}
