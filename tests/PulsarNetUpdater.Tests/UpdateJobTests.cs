/*
 * Accept, Log in and the archive extraction they rest on, against the stand-in database.
 */
using System.IO.Compression;
using Microsoft.Win32;

namespace PulsarNetUpdater.Tests;

public class UpdateJobTests
{
    [Fact]
    public void AutoAcceptUpdatesTheApplicationStartsItAndEndsTheHost()
    {
        TestSupport.ResetUserRegistry();
        // The folder that the run with -d PULSAR -a PULSAR_ERP is expected to update, beside the
        // program.
        var updateDirectory = Path.Combine(TestSupport.ProgramDirectory, "PULSAR-PULSAR_ERP");
        var dxRuntimes = Path.Combine(TestSupport.AppData, "Pulsar", "DxRuntimes");
        // Both folders are removed first, so everything checked afterwards comes from this run
        // alone.
        foreach (var directory in new[] { updateDirectory, dxRuntimes })
        {
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
        }
        // A file already there with the right size but other content fails the hash check.
        Directory.CreateDirectory(updateDirectory);
        var ini = Path.Combine(updateDirectory, "pulsar.ini");
        File.WriteAllBytes(ini, new byte[TestSupport.SeededFile("pulsar.ini").Length]);
        // A marker file in the temp folder; after the run only the part after @ changes, from
        // OLD:1521/X to LOCALHOST:1521/PULSAR, and 1200 stays.
        var marker = Path.Combine(Path.GetTempPath(), "4F30CC59A263447F9418E2C46CD0F634.txt");
        File.WriteAllText(marker, "1200@OLD:1521/X");

        // -y accepts the update without asking; the run must end with exit code 0 within 90 s.
        Assert.Equal(0, TestSupport.RunProgram(TimeSpan.FromSeconds(90), "-d", "PULSAR", "-a", "PULSAR_ERP", "-y"));

        Assert.Equal(TestSupport.SeededFile("pulsar.ini"), File.ReadAllBytes(ini));
        // Pulsar.Erp.Stary.dll must not be present in the update folder after the run.
        Assert.False(File.Exists(Path.Combine(updateDirectory, "Pulsar.Erp.Stary.dll")));
        // DevExpress runtimes go to the per-user AppData folder DX_DLL_24_1, not into the update
        // folder.
        Assert.True(File.Exists(Path.Combine(dxRuntimes, "DX_DLL_24_1", "DevExpress.Data.v24.1.dll")));
        var application = Path.Combine(updateDirectory, "Pulsar_Erp");
        Assert.Contains($"folder {application}", File.ReadAllText(Path.Combine(application, "started.txt")));
        Assert.Equal("1200@LOCALHOST:1521/PULSAR", File.ReadAllText(marker));
    }

    [Fact]
    public async Task LogInSyncsTheNetApplicationAndRemembersTheUserAndPassword()
    {
        TestSupport.ResetUserRegistry();
        var launcher = Path.Combine(TestSupport.AppData, "Pulsar", "PulsarLauncher");
        if (Directory.Exists(launcher)) Directory.Delete(launcher, true);
        var cache = Path.Combine(launcher, "PULSAR");
        // A rejected password fails the command and is not remembered.
        var rejected = TestSupport.CreateViewModel(new AppParams());
        rejected.DataSource = TestSupport.Reachable;
        rejected.UserName = "JKOWALSKI";
        rejected.Password = "Zle";
        await Assert.ThrowsAnyAsync<Exception>(() => rejected.LoginCommand.ExecuteAsync(null));
        // The Cred value name is user@host:port/service without the #PULSAR alias, while
        // LastLoginData keeps the full key.
        Assert.Null(Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Pulsar", "LastLoginData", null));
        Assert.Null(Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Pulsar\Cred", "JKOWALSKI@LOCALHOST:1521/PULSAR", null));

        var viewModel = TestSupport.CreateViewModel(new AppParams());
        viewModel.DataSource = TestSupport.Reachable;
        viewModel.UserName = "JKOWALSKI";
        viewModel.Password = "Haslo123";
        viewModel.CanLogin = true;

        await viewModel.LoginCommand.ExecuteAsync(null);

        foreach (var file in new[] { "Pulsar.Net.dll", "Pulsar.Net.dll.config" })
        {
            // Both files in the per-user launcher cache for PULSAR must match the seeded bytes
            // exactly.
            Assert.Equal(TestSupport.SeededFile(file), File.ReadAllBytes(Path.Combine(cache, file)));
        }
        Assert.False(File.Exists(Path.Combine(cache, "Pulsar.Net.Stary.dll")));
        Assert.Equal("JKOWALSKI@" + TestSupport.Reachable, Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Pulsar", "LastLoginData", null));
        // The stored credential must not hold the password as plain text.
        Assert.DoesNotContain("Haslo123", $"{Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Pulsar\Cred", "JKOWALSKI@LOCALHOST:1521/PULSAR", null)}");

        // The next sign-in gets the password back and takes a missing file from the intact
        // _downloads copy, with no download.
        File.Delete(Path.Combine(cache, "Pulsar.Net.dll"));
        var again = TestSupport.CreateViewModel(new AppParams());
        again.UserName = "JKOWALSKI";
        again.DataSource = TestSupport.Reachable;
        // The password is read back from the Cred value once both UserName and DataSource are set.
        Assert.Equal("Haslo123", again.Password);
        var downloadProgress = 0;
        // Each CurrentProgress change is counted; any count above zero means a download happened.
        again.PropertyChanged += (s, e) => downloadProgress += e.PropertyName == nameof(again.CurrentProgress) ? 1 : 0;
        again.CanLogin = true;
        // The registry is cleared after the password has been read back, so the check after this
        // login shows that LastLoginData was written again by it.
        TestSupport.ResetUserRegistry();

        await again.LoginCommand.ExecuteAsync(null);

        Assert.Equal(TestSupport.SeededFile("Pulsar.Net.dll"), File.ReadAllBytes(Path.Combine(cache, "Pulsar.Net.dll")));
        // No progress change at all: the missing file came from the _downloads copy.
        Assert.Equal(0, downloadProgress);
        Assert.Equal("JKOWALSKI@" + TestSupport.Reachable, Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Pulsar", "LastLoginData", null));

        // A _downloads copy whose content no longer fits its hash name is dropped and the file
        // downloaded again.
        File.Delete(Path.Combine(cache, "Pulsar.Net.dll"));
        // Single throws unless exactly one file in _downloads is larger than 1000 bytes; that one
        // is taken as the copy of Pulsar.Net.dll.
        var copy = Directory.GetFiles(Path.Combine(launcher, "_downloads")).Single(f => new FileInfo(f).Length > 1000);
        File.WriteAllText(copy, "broken");

        await again.LoginCommand.ExecuteAsync(null);

        Assert.Equal(TestSupport.SeededFile("Pulsar.Net.dll"), File.ReadAllBytes(Path.Combine(cache, "Pulsar.Net.dll")));
        // The broken copy is replaced by the newly downloaded bytes as well.
        Assert.Equal(TestSupport.SeededFile("Pulsar.Net.dll"), File.ReadAllBytes(copy));
        Assert.True(downloadProgress > 0);
    }

    [Fact]
    public async Task CompareAndExtractKeepsMatchingFilesAndRewritesChangedOnes()
    {
        var directory = TestSupport.NewTempDirectory();
        var zip = Path.Combine(directory, "Pulsar.App.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in new[] { ("same.txt", "abc"), ("sub/changed.txt", "new content") })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }
        var destination = Path.Combine(directory, "Pulsar_App");
        Directory.CreateDirectory(Path.Combine(destination, "sub"));
        var same = Path.Combine(destination, "same.txt");
        File.WriteAllText(same, "abc");
        // An old timestamp set by hand shows whether same.txt gets rewritten.
        var untouched = new DateTime(2001, 1, 1);
        File.SetLastWriteTime(same, untouched);
        var changed = Path.Combine(destination, "sub", "changed.txt");
        File.WriteAllText(changed, "old content");
        long reported = 0;

        await ZipComparer.CompareAndExtract(zip, destination, new Reports(size => reported += size));

        Assert.Equal(untouched, File.GetLastWriteTime(same));
        Assert.Equal("new content", File.ReadAllText(changed));
        // Progress counts every entry's size, matching ones included: "abc" is 3 bytes and "new
        // content" 11, so 14 in total.
        Assert.Equal(3 + 11, reported);
        Directory.Delete(directory, true);
    }

    /// <summary>
    /// Reports each value straight to the callback, unlike Progress&lt;T&gt;, which may post it to
    /// a synchronization context, so the sum is complete when the await returns.
    /// </summary>
    private sealed class Reports(Action<long> report) : IProgress<long>
    {
        public void Report(long value) => report(value);
    }
}
