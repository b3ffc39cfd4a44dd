/*
 * The sign-in window, started as the program starts it. The program runs in an application
 * domain of its own, where it is the entry assembly, so that it finds tnsnames.ora beside itself
 * and the data-source check starts the built program again as it does for a user; a driver inside
 * that domain works the window.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace PulsarNetUpdater.Tests;

public class WindowTests
{
    [Fact]
    public async Task WindowListsSourcesAndApplicationsChecksSourcesLogsInAndCancelEndsTheHost()
    {
        TestSupport.ResetUserRegistry();
        var launcher = Path.Combine(TestSupport.AppData, "Pulsar", "PulsarLauncher");
        if (Directory.Exists(launcher)) Directory.Delete(launcher, true);
        using var program = new ProgramDomain();
        var driver = program.Driver;

        Assert.True(driver.WaitForItems(1, 3));
        Assert.Equal([TestSupport.Reachable, TestSupport.Unreachable], driver.Items(0));
        Assert.Equal(["PULSAR_NET", "PULSAR_ERP", "NARZEDZIA"], driver.Items(1));

        driver.Click("Check data sources");
        Assert.True(driver.WaitForItems(0, 1));
        Assert.Equal([TestSupport.Reachable], driver.Items(0));

        driver.Type(0, "JKOWALSKI");
        driver.Type(1, "Haslo123");
        driver.Click("Zaloguj");
        Assert.True(TestSupport.WaitUntil(() => File.Exists(Path.Combine(launcher, "PULSAR", "Pulsar.Net.dll"))));

        driver.Click("Cancel");
        Assert.Same(program.Run, await Task.WhenAny(program.Run, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.Equal(0, await program.Run);
    }
}

/// <summary>
/// The built program beside the tests, run in a domain of its own as its entry assembly.
/// </summary>
internal sealed class ProgramDomain : IDisposable
{
    private readonly AppDomain domain;

    public ProgramDomain()
    {
        var programPath = TestSupport.ProgramPath;
        domain = AppDomain.CreateDomain("program", null, new AppDomainSetup
        {
            ApplicationBase = Path.GetDirectoryName(programPath),
            ConfigurationFile = programPath + ".config",
        });
        Driver = (WindowDriver)domain.CreateInstanceAndUnwrap(typeof(WindowDriver).Assembly.FullName, typeof(WindowDriver).FullName!);
        Run = Task.Run(() => domain.ExecuteAssembly(programPath));
        Assert.True(Driver.WaitForItems(0, -1));
    }

    public WindowDriver Driver { get; }

    public Task<int> Run { get; }

    public void Dispose() => AppDomain.Unload(domain);
}

/// <summary>
/// Works the open window from inside the program's domain.
/// </summary>
public class WindowDriver : MarshalByRefObject
{
    private static Form Window => Application.OpenForms.Cast<Form>().Single(f => f is Form1);

    private static T OnWindow<T>(Func<Form, T> func)
    {
        var window = Window;
        return (T)window.Invoke(func, window);
    }

    private static IEnumerable<Control> All(Control control)
        => control.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    /// <summary>
    /// Waits until the combo box lists that many values; -1 waits for the window.
    /// </summary>
    public bool WaitForItems(int combo, int count) => TestSupport.WaitUntil(() =>
    {
        try
        {
            return count < 0 ? Window != null : Items(combo).Length == count;
        }
        catch (InvalidOperationException)
        {
            // The window is not open yet.
            return false;
        }
    }, 30);

    /// <summary>
    /// The values listed by the window's combo boxes: 0 the data sources, 1 the applications.
    /// </summary>
    public string[] Items(int combo) => OnWindow(w => All(w).OfType<ImageComboBoxEdit>().ElementAt(combo)
        .Items.Cast<ImageComboBoxItem>().Select(i => (string)i.Value).ToArray());

    /// <summary>
    /// Loads the data sources as the window does, with this -d option, in the program's domain;
    /// gives the chosen one first, then the list.
    /// </summary>
    public string[] LoadDataSources(string databaseName)
    {
        var viewModel = TestSupport.CreateViewModel(new AppParams { DefaultDatabaseName = databaseName });
        viewModel.LoadDataAsync().GetAwaiter().GetResult();
        return [viewModel.DataSource!, .. viewModel.DataSourceItemsSource.Keys.OrderBy(k => k)];
    }

    /// <summary>
    /// Fills a text box: 0 the user name, 1 the password.
    /// </summary>
    public void Type(int box, string text) => OnWindow(w => All(w).OfType<TextEdit>().ElementAt(box).Text = text);

    public void Click(string text) => OnWindow(w =>
    {
        All(w).OfType<SimpleButton>().Single(b => b.Text == text).PerformClick();
        return true;
    });
}
