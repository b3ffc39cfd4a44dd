/*
 * Start options parsed once by Program.ParseAppParams from -d, -a and -y.
 */
namespace PulsarNetUpdater;

public record AppParams
{
    public string DefaultDatabaseName { get; set; } = string.Empty;
    public string DefaultAppName { get; set; } = string.Empty;
    public bool AutoAccept { get; set; }
}
