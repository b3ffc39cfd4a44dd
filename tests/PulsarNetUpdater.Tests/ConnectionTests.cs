/*
 * Jobs that reach the stand-in database: the -cc= connection test and the application list.
 */
namespace PulsarNetUpdater.Tests;

public class ConnectionTests
{
    [Fact]
    public void ConnectionCheckExitsWithSuccessOnlyWhereTheServerAnswers()
    {
        Assert.Equal(0, TestSupport.RunProgram(TimeSpan.FromSeconds(30), "-cc=LOCALHOST:1521/PULSAR"));
        Assert.Equal(1, TestSupport.RunProgram(TimeSpan.FromSeconds(30), "-cc=LOCALHOST:1529/PULSAR"));
    }

    [Fact]
    public async Task ApplicationListLeavesOutNonNetApplicationsAndTakesTheStartOption()
    {
        TestSupport.ResetUserRegistry();
        var viewModel = TestSupport.CreateViewModel(new AppParams { DefaultAppName = "narzedzia" });
        viewModel.DataSource = TestSupport.Reachable;

        await viewModel.OnLoadApplicationsAsync();

        // The names are sorted before comparing, so only which applications appear is tested, not
        // their order.
        Assert.Equal(["NARZEDZIA", "PULSAR_ERP", "PULSAR_NET"], viewModel.ApplicationItemsSource.Select(w => w.NAZWA_APLIK).OrderBy(w => w));
        // The start option keeps its lower-case spelling here even though the list holds the
        // upper-case NARZEDZIA.
        Assert.Equal("narzedzia", viewModel.Application);
        Assert.True(viewModel.ApplicationEnabled);
    }
}
