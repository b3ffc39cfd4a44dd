/*
 * Holds one file-version row as a record whose properties wrap private backing fields. Record
 * equality compares every field, so two rows with identical values are equal.
 */
using System;

namespace PulsarNetUpdater.Model
{
    public record GA_WERSJE
    {
        private int? hq = null;
        public int? ID_WERSJI_PLIKU { get => hq; set => hq = value; }
        private int? hr = null;
        public int? ID_PLIKU { get => hr; set => hr = value; }
        private DateTime? hs = null;
        public DateTime? DATA_WERSJI { get => hs; set => hs = value; }
        /// <summary>
        /// ht has no initializer, so ROZMIAR_WERSJI reads 0 when unset, unlike the nullable id and
        /// date fields, which read null.
        /// </summary>
        private long ht;
        public long ROZMIAR_WERSJI { get => ht; set => ht = value; }
        private string hu = string.Empty;
        public string OPIS { get => hu; set => hu = value; }
        private string hv = string.Empty;
        /// <summary>
        /// CRC32H and MD5H start as empty strings, never null, until a value is assigned.
        /// </summary>
        public string CRC32H { get => hv; set => hv = value; }
        private string hw = string.Empty;
        public string MD5H { get => hw; set => hw = value; }
    }
}
