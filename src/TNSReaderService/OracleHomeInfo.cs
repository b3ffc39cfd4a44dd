/*
 * Describes one registered Oracle home and the tnsnames.ora file found for it.
 */
namespace PulsarNetUpdater.TNSReaderService;

public record OracleHomeInfo
{
    public string HomeName { get; set; } = string.Empty;
    public string TnsFilePath { get; set; } = string.Empty;
    public string HomePath { get; set; } = string.Empty;
}
