/*
 * The data-source list: tnsnames.ora beside the executable and in registered Oracle homes.
 */
using Microsoft.Win32;

namespace PulsarNetUpdater.Tests;

public class DataSourceListTests
{
    [Fact]
    public void ListJoinsTheFileBesideTheProgramWithRegisteredHomesAndTakesTheStartOption()
    {
        TestSupport.ResetUserRegistry();
        var home = TestSupport.NewTempDirectory();
        Directory.CreateDirectory(Path.Combine(home, "network", "admin"));
        // Written into the fake Oracle home: PULSAR duplicates the entry beside the program, the
        // two aliases ARCHIWUM and ARCH2 share one SID-based description, and ZAPAS is a failover
        // list.
        File.WriteAllText(Path.Combine(home, "network", "admin", "tnsnames.ora"), """
            # PULSAR repeats the entry of the file beside the program.
            PULSAR = (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = localhost)(PORT = 1521))
                (CONNECT_DATA = (SERVICE_NAME = PULSAR)))
            ARCHIWUM, ARCH2 = (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = localhost)(PORT = 1521))
                (CONNECT_DATA = (SID = ARCH)))
            # A failover list: the first description is the one used.
            ZAPAS = (DESCRIPTION_LIST =
                (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = localhost)(PORT = 1521)) (CONNECT_DATA = (SERVICE_NAME = ZAPAS)))
                (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = zapas)(PORT = 1521)) (CONNECT_DATA = (SERVICE_NAME = ZAPAS))))
            """);
        // A key under HKLM\SOFTWARE\ORACLE with ORACLE_HOME pointing at the temp folder makes that
        // folder a registered home whose network\admin\tnsnames.ora is read.
        const string homeKey = @"SOFTWARE\ORACLE\KEY_PulsarTests";
        using (var key = Registry.LocalMachine.CreateSubKey(homeKey))
        {
            key.SetValue("ORACLE_HOME_NAME", "PulsarTests");
            key.SetValue("ORACLE_HOME", home);
        }
        try
        {
            using var program = new ProgramDomain();

            var dataSources = program.Driver.LoadDataSources("arch2");

            // The start option "arch2" matches the alias ARCH2 in any case and is put first, as
            // host upper-cased, port, SID used as the service, then # and the alias.
            Assert.Equal("LOCALHOST:1521/ARCH#ARCH2", dataSources[0]);
            // After the first item come all keys once each in ordinal order, the chosen one
            // included, so PULSAR, listed in both files, appears once, and ZAPAS takes localhost
            // from its first description.
            Assert.Equal(["LOCALHOST:1521/ARCH#ARCH2", "LOCALHOST:1521/ARCH#ARCHIWUM", TestSupport.Reachable, "LOCALHOST:1521/ZAPAS#ZAPAS", TestSupport.Unreachable], dataSources.Skip(1));
        }
        finally
        {
            // Removed in finally so a failed assert does not leave the fake home registered for
            // the tests that follow.
            Registry.LocalMachine.DeleteSubKeyTree(homeKey, false);
            Directory.Delete(home, true);
        }
    }
}
