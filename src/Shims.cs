/*
 * Members of newer .NET that the files call and that neither .NET Framework 4.8 nor the Polyfill
 * package gives as the program needs them under Mono.
 */
using System.Data.Common;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Text.RegularExpressions
{
    /// <summary>
    /// Marks a partial method whose body returns a Regex for the pattern; the bodies are below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class GeneratedRegexAttribute(string pattern) : Attribute
    {
        public string Pattern { get; } = pattern;
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Used by the compiler for a range of an array, such as args[1..].
    /// </summary>
    internal static class RuntimeHelpers
    {
        public static T[] GetSubArray<T>(T[] array, Range range)
        {
            var (offset, length) = range.GetOffsetAndLength(array.Length);
            var result = new T[length];
            Array.Copy(array, offset, result, 0, length);
            return result;
        }
    }
}

namespace PulsarNetUpdater.TNSReaderService
{
    public static partial class OracleUtils
    {
        private static readonly Regex newLineRegex = new(@"\r\n|\r|\n");
        private static partial Regex NewLineRegex() => newLineRegex;
    }

    public partial record TnsEntry
    {
        private static readonly Regex whiteSpaceRegex = new(@"\s+");
        private static partial Regex WhiteSpaceRegex() => whiteSpaceRegex;
    }
}

namespace PulsarNetUpdater
{
    internal static class Shims
    {
        extension(Environment)
        {
            /// <summary>
            /// The running .exe. Under Mono the process's main module is the runtime itself, so
            /// the path comes from the entry assembly.
            /// </summary>
            public static string? ProcessPath => Assembly.GetEntryAssembly()?.Location;

            public static int ProcessId => System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        extension(Task task)
        {
            public bool IsCompletedSuccessfully => task.Status == TaskStatus.RanToCompletion;
        }

        extension(DbConnection connection)
        {
            public Task CloseAsync()
            {
                connection.Close();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Extracts as System.IO.Compression does and, outside Windows, gives the file the Unix
        /// mode that the archive recorded, as newer .NET does, so that an extracted program can
        /// start.
        /// </summary>
        public static void ExtractToFile(this ZipArchiveEntry entry, string destinationFileName, bool overwrite)
        {
            ZipFileExtensions.ExtractToFile(entry, destinationFileName, overwrite);
            var mode = (entry.ExternalAttributes >> 16) & 0x1FF;
            if (mode != 0 && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                File.SetUnixFileMode(destinationFileName, (UnixFileMode)mode);
            }
        }
    }
}
