/*
 * The modes that replace an executable with the running one: -updateOld= and the self-update
 * check that hands over to -update=.
 */
using System.Diagnostics;
using System.Reflection;
using Mono.Cecil;

namespace PulsarNetUpdater.Tests;

public class UpdateModeTests
{
    [Fact]
    public void UpdateOldWaitsWhileTheTargetRunsThenReplacesAndStartsIt()
    {
        var directory = TestSupport.NewTempDirectory();
        TestSupport.CopyProgramTo(directory);
        var target = Path.Combine(directory, "Pulsar.exe");
        // The target is a copy of /bin/sleep, so when started with "3" it runs for about three
        // seconds and then exits by itself, giving -updateOld a process to wait for.
        File.Copy("/bin/sleep", target);
        try
        {
            using var running = TestSupport.StartProgram(target, "3");
            var watch = Stopwatch.StartNew();

            Assert.Equal(0, TestSupport.RunProgram(TimeSpan.FromSeconds(60), $"-updateOld={target}"));

            Assert.True(running.HasExited);
            // The sleep started before the stopwatch with a three-second argument, so more than
            // two seconds shows that -updateOld waited for it and did not replace the file at
            // once.
            Assert.True(watch.Elapsed > TimeSpan.FromSeconds(2));
            // After the replacement the target holds the tested program's own bytes.
            Assert.Equal(File.ReadAllBytes(TestSupport.ProgramPath), File.ReadAllBytes(target));
            // A process holding the target shows that the replaced file was started again. Polling
            // covers the delay before it launches.
            Assert.True(TestSupport.WaitUntil(() => Program.GetProcessesLockingFile(target).Length > 0));
        }
        finally
        {
            // Kills the started copy so that it does not outlive the test.
            TestSupport.KillProcessesOf(target);
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void SelfUpdateStartsTheNewerBuildWhichReplacesTheOldOneAndStartsItWithTheSameArguments()
    {
        TestSupport.ResetUserRegistry();
        // The current build, placed under the downloads folder, serves as the newer build for the
        // old one to find.
        var newBuild = Path.Combine(TestSupport.AppData, "Pulsar", "AutoUpdateServiceDownloads", "Temp");
        TestSupport.CopyProgramTo(newBuild);
        var directory = TestSupport.NewTempDirectory();
        TestSupport.CopyProgramTo(directory);
        var oldBuild = Path.Combine(directory, "PulsarNetUpdater.exe");
        using (var assembly = AssemblyDefinition.ReadAssembly(TestSupport.ProgramPath))
        {
            assembly.Name.Version = new Version(0, 9, 0, 0);
            assembly.Write(oldBuild);
        }
        try
        {
            using var old = TestSupport.StartProgram(oldBuild, "-d", "PULSAR");

            Assert.True(old.WaitForExit(60000));
            Assert.True(TestSupport.WaitUntil(() => Program.GetProcessesLockingFile(oldBuild).Length > 0));
            Assert.Equal(new Version(1, 0, 0, 0), AssemblyName.GetAssemblyName(oldBuild).Version);
            var restarted = Program.GetProcessesLockingFile(oldBuild).Single();
            // /proc cmdline separates arguments with NUL bytes and ends with one. This checks that
            // the restarted process got -d PULSAR as its last arguments.
            Assert.EndsWith("\0-d\0PULSAR\0", File.ReadAllText($"/proc/{restarted.Id}/cmdline"));
        }
        finally
        {
            TestSupport.KillProcessesOf(oldBuild);
            Directory.Delete(newBuild, true);
            Directory.Delete(directory, true);
        }
    }
}
