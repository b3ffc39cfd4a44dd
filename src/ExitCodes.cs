/*
 * Process exit codes of the maintenance modes; CheckConnectionByProcess reads Success as a
 * reachable data source.
 */
namespace PulsarLauncherMini;

public enum ExitCodes
{
    Success = 0,
    Fail = 1
}
