/*
 * Source of the connection entries that fill the data-source list.
 */
namespace PulsarNetUpdater.TNSReaderService;

public interface ITnsReaderService
{
    TnsEntry[] GetAllTnsEntriesList();
}
