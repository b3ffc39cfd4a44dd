/*
 * Holds one stored-file row as a record whose properties wrap private backing fields. Nullable
 * ints start as null and strings start empty. Record equality compares those fields, so two rows
 * with identical values are equal.
 */
namespace PulsarNetUpdater.Model
{
    public record GA_PLIKI
    {
        private int? _idPliku = null;
        public int? ID_PLIKU { get => _idPliku; set => _idPliku = value; }
        private string _nazwaPliku = string.Empty;
        public string NAZWA_PLIKU { get => _nazwaPliku; set => _nazwaPliku = value; }
        private int? _idWersjiPlikuAkt = null;
        public int? ID_WERSJI_PLIKU_AKT { get => _idWersjiPlikuAkt; set => _idWersjiPlikuAkt = value; }
        private string _opis = string.Empty;
        public string OPIS { get => _opis; set => _opis = value; }
        private string _nazwaAplik = string.Empty;
        public string NAZWA_APLIK { get => _nazwaAplik; set => _nazwaAplik = value; }
        private int? _czynnosc = null;
        public int? CZYNNOSC { get => _czynnosc; set => _czynnosc = value; }
        /// <summary>
        /// Returns NAZWA_PLIKU, so controls that display items through ToString show that value,
        /// which is empty when it was never set.
        /// </summary>
        public override string ToString() => NAZWA_PLIKU;
    }
}
