/* Stand-in for the WMI classes of System.Management (Mono's throw NotImplementedException): answers
   "SELECT <columns> FROM Win32_Process" with ProcessId, Name and ExecutablePath of the running
   processes, read from Linux's /proc; a program run by Mono reports its .exe, as on Windows. */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;

        // Nothing is held between calls here; WMI's releases its COM objects.
        public void Dispose() { }

        public ManagementObjectSearcher(string queryString) => query = queryString;

        public ManagementObjectCollection Get()
        {
            if (!Regex.IsMatch(query, @"^\s*SELECT\s.+\sFROM\s+Win32_Process\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                throw new NotSupportedException("WMI stand-in answers only SELECT ... FROM Win32_Process: " + query);
            var list = new List<ManagementObject>();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                if (!uint.TryParse(Path.GetFileName(dir), out var id)) continue;
                string? path = ReadLink(dir + "/exe"), name = null;
                try
                {
                    if (path != null && Path.GetFileName(path).StartsWith("mono", StringComparison.Ordinal)) path = MonoProgram(dir) ?? path;
                    name = path != null ? Path.GetFileName(path) : File.ReadAllText(dir + "/comm").TrimEnd('\n');
                }
                catch { }
                if (name != null) list.Add(new ManagementObject(new Dictionary<string, object?> { ["ProcessId"] = id, ["Name"] = name, ["ExecutablePath"] = path }));
            }
            return new ManagementObjectCollection(list);
        }

        // The first argument after the runtime's own options that names a .exe or .dll, made absolute against the process's cwd.
        static string? MonoProgram(string dir)
        {
            var args = File.ReadAllText(dir + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            var prog = args.Skip(1).FirstOrDefault(a => !a.StartsWith("-", StringComparison.Ordinal));
            if (prog == null || !Regex.IsMatch(prog, @"\.(exe|dll)$", RegexOptions.IgnoreCase)) return null;
            var cwd = ReadLink(dir + "/cwd");
            return Path.GetFullPath(cwd != null ? Path.Combine(cwd, prog) : prog);
        }

        [DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buf, int size);

        static string? ReadLink(string path)
        {
            var buf = new byte[4096];
            var n = readlink(path, buf, buf.Length);
            return n > 0 ? Encoding.UTF8.GetString(buf, 0, n) : null;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        public void Dispose() { }
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) => this.items = items;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ManagementObject : IDisposable
    {
        public void Dispose() { }
        readonly Dictionary<string, object?> values;
        internal ManagementObject(Dictionary<string, object?> values) => this.values = values;
        public object? this[string propertyName] => values[propertyName];
    }
}
