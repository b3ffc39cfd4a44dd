/*
 * Hashing shared by the update and login jobs, and the protection of the stored password: it is
 * kept as Base64 of data that only the same Windows user can unprotect.
 */
using System.Security.Cryptography;
using System.Text;

namespace PulsarNetUpdater;

public static class CryptoUtils
{
    /// <summary>
    /// Hashes the stream in 1 MB blocks, reporting each block's length, and returns the hash as
    /// upper-case hex without dashes; a cancelled run returns an empty string.
    /// </summary>
    public static async Task<string> ComputeHashAsync(
    HashAlgorithm source,
    Stream input,
    CancellationToken cancellationToken,
    IProgress<long>? progress = null)
    {
        var buff = new byte[1024 * 1024];

        int readBytes;

        while ((readBytes = await input.ReadAsync(buff)) > 0)
        {
            source.TransformBlock(buff, 0, readBytes, null, 0);


            progress?.Report(readBytes);

            if (cancellationToken.IsCancellationRequested)
            {
                return string.Empty;
            }
        }

        source.TransformFinalBlock([], 0, 0);

        return BitConverter.ToString(source.Hash).Replace("-", String.Empty);
    }

    public static string Encrypt(string plainText)
        => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser));

    public static string Decrypt(string cipherText)
        => Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, DataProtectionScope.CurrentUser));
}
