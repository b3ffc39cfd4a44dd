/*
 * Holds one stored-file row as a record whose properties wrap private backing fields. Nullable
 * ints start as null and strings start empty. Record equality compares those fields, so two rows
 * with identical values are equal.
 */
namespace PulsarNetUpdater.Model
{
    public record GA_PLIKI
    {
        private int? hk = null;
        public int? ID_PLIKU { get => hk; set => hk = value; }
        private string hl = string.Empty;
        public string NAZWA_PLIKU { get => hl; set => hl = value; }
        private int? hm = null;
        public int? ID_WERSJI_PLIKU_AKT { get => hm; set => hm = value; }
        private string hn = string.Empty;
        public string OPIS { get => hn; set => hn = value; }
        private string ho = string.Empty;
        public string NAZWA_APLIK { get => ho; set => ho = value; }
        private int? hp = null;
        public int? CZYNNOSC { get => hp; set => hp = value; }
        /// <summary>
        /// Returns NAZWA_PLIKU, so controls that display items through ToString show that value,
        /// which is empty when it was never set.
        /// </summary>
        public override string ToString() => NAZWA_PLIKU;
    }
}
