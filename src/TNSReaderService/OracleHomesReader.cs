/*
 * Collects Oracle connection entries from every tnsnames.ora file it can find. It looks in Oracle
 * homes registered under both the 64-bit and 32-bit registry views, in directories on PATH, in the
 * executable's folder and in one fixed legacy location. Registry lookups yield OracleHomeInfo
 * records, which are merged into a set and mapped by file path so that entries parsed from a
 * home's file can be tagged with that home. Each existing file is parsed by TnsParser, every entry
 * gets its Id, and identical entries collapse through record equality.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace PulsarNetUpdater.TNSReaderService;

public class OracleHomesReader : ITnsReaderService
{
    /// <summary>
    /// Keeps only PATH entries whose directory can be listed; empty, missing or inaccessible
    /// entries make Directory.GetFiles throw and are skipped. The set ignores case, so entries
    /// differing only in case appear once.
    /// </summary>
    private HashSet<string> GetSystemPath()
    {
        string pathEnv = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        HashSet<string> pathList = new(StringComparer.CurrentCultureIgnoreCase);
        foreach (string path in pathEnv.Split(';'))
        {
            try
            {
                Directory.GetFiles(path);
                pathList.Add(path);
            }
            catch { }
        }
        pathList.Remove(string.Empty);
        return pathList;
    }

    private IEnumerable<OracleHomeInfo> GetOracleHomes32()
    {
        using var key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        return GetOracleHomesFromRegistry(key32).ToArray();
    }

    private IEnumerable<OracleHomeInfo> GetOracleHomes64()
    {
        using var key64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        return GetOracleHomesFromRegistry(key64).ToArray();
    }

    /// <summary>
    /// Reads the 64-bit view first, then the 32-bit one; record equality drops a home that both
    /// views report identically.
    /// </summary>
    private HashSet<OracleHomeInfo> GetOracleHomesInfo()
    {
        HashSet<OracleHomeInfo> result = new();
        foreach (var item in GetOracleHomes64()) result.Add(item);
        foreach (var item in GetOracleHomes32()) result.Add(item);
        return result;
    }

    /// <summary>
    /// Lazily yields homes under SOFTWARE\ORACLE that have both an ORACLE_HOME_NAME and an
    /// ORACLE_HOME value; a null value formats to an empty string and is skipped.
    /// </summary>
    private static IEnumerable<OracleHomeInfo> GetOracleHomesFromRegistry(RegistryKey key)
    {
        using var rgkAllHome = key.OpenSubKey(@"SOFTWARE\ORACLE");
        if (rgkAllHome == null) yield break;
        foreach (string keyName in rgkAllHome.GetSubKeyNames())
        {
            using var rgkHome = rgkAllHome.OpenSubKey(keyName);
            if (rgkHome == null) continue;
            string homeName = $"{rgkHome.GetValue("ORACLE_HOME_NAME")}";
            if (homeName is not { Length: > 0 }) continue;
            string path = $"{rgkHome.GetValue("ORACLE_HOME")}";
            if (path is not { Length: > 0 }) continue;
            // Prefers network\admin\tnsnames.ora and falls back to net80\admin, so a home with
            // neither file is not returned. HomeName takes the subkey name; the ORACLE_HOME_NAME
            // value only decides whether the home is included.
            string filePath = path + @"\network\admin\tnsnames.ora";
            if (File.Exists(filePath))
            {
                yield return new OracleHomeInfo { HomeName = keyName, TnsFilePath = filePath, HomePath = path };
            }
            else
            {
                filePath = path + @"\net80\admin\tnsnames.ora";
                if (File.Exists(filePath))
                    yield return new OracleHomeInfo { HomeName = keyName, TnsFilePath = filePath, HomePath = path };
            }
        }
    }

    public TnsEntry[] GetAllTnsEntriesList()
    {
        var oracleHomes = GetOracleHomesInfo();
        // Several homes can share one file, so the first home listed for each path is the one
        // used.
        var tnsFilePathHomeInfoMap = oracleHomes
            .GroupBy(p => p.TnsFilePath)
            .ToDictionary(p => p.Key, p => p.First());

        HashSet<string> tnsFilesPaths = new HashSet<string>(oracleHomes.Select(w => w.TnsFilePath), StringComparer.OrdinalIgnoreCase);
        // For each PATH directory, both its network\admin\tnsnames.ora and a tnsnames.ora directly
        // in it become candidates; paths that are not existing files are skipped later by
        // File.Exists.
        foreach (string path in GetSystemPath())
        {
            tnsFilesPaths.Add(Path.Combine(path, @"network\admin\tnsnames.ora"));
            tnsFilesPaths.Add(Path.Combine(path, "tnsnames.ora"));
        }
        tnsFilesPaths.Add(Path.Combine(Path.GetDirectoryName(Environment.ProcessPath), "tnsnames.ora"));
        tnsFilesPaths.Add(@"C:\orant\net80\admin\tnsnames.ora");

        tnsFilesPaths.Remove(string.Empty);
        if (tnsFilesPaths.Count == 0) return [];

        TnsParser parser = new TnsParser();
        HashSet<TnsEntry> result = new HashSet<TnsEntry>();
        foreach (string filePath in tnsFilesPaths)
        {
            if (!File.Exists(filePath)) continue;
            var tnsEntriesList = parser.ParseFile(filePath);
            foreach (var entry in tnsEntriesList)
            {
                // Only entries from a registered home's file get that home's upper-cased name and
                // install path, which replace the file path the parser stored in HomePath.
                if (tnsFilePathHomeInfoMap.TryGetValue(filePath, out var homeInfo))
                {
                    entry.HomeName = homeInfo.HomeName.ToUpper();
                    entry.HomePath = homeInfo.HomePath;
                }
                entry.Id = entry.GetId();
                result.Add(entry);
            }
        }
        return result.ToArray();
    }

    public TnsEntry[] GetTnsEntriesByFilePath(string filePath)
    {
        var parser = new TnsParser();
        return parser.ParseFile(filePath).ToArray();
    }

    public static string GetDefaultDataSource()
    {
        // An empty machine name opens the local machine's hive; when the key is missing, the
        // result is an empty string.
        using var remote = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, string.Empty);
        using var key = remote.OpenSubKey(@"SOFTWARE\\ORACLE");
        return key is not null ? Convert.ToString(key.GetValue("LOCAL")).ToUpper() : string.Empty;
    }
}
