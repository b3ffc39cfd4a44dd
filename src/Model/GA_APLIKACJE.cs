/*
 * Holds one application row as a record whose properties wrap private backing fields. A null
 * CZY_NET is kept as null, so the reader can tell it apart from an explicit 0.
 */
namespace PulsarNetUpdater.Model
{
    public record GA_APLIKACJE
    {
        private string _nazwaAplik = string.Empty;
        public string NAZWA_APLIK { get => _nazwaAplik; set => _nazwaAplik = value; }
        private int? _czyNet = null;
        public int? CZY_NET { get => _czyNet; set => _czyNet = value; }
        /// <summary>
        /// Returns NAZWA_APLIK, so controls that display items through ToString show that value.
        /// </summary>
        public override string ToString() => NAZWA_APLIK;
    }
}
