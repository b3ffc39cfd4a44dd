/*
 * Holds one file-version row as a record whose properties wrap private backing fields. Record
 * equality compares every field, so two rows with identical values are equal.
 */
using System;

namespace PulsarNetUpdater.Model
{
    public record GA_WERSJE
    {
        private int? _idWersjiPliku = null;
        public int? ID_WERSJI_PLIKU { get => _idWersjiPliku; set => _idWersjiPliku = value; }
        private int? _idPliku = null;
        public int? ID_PLIKU { get => _idPliku; set => _idPliku = value; }
        private DateTime? _dataWersji = null;
        public DateTime? DATA_WERSJI { get => _dataWersji; set => _dataWersji = value; }
        /// <summary>
        /// _rozmiarWersji has no initializer, so ROZMIAR_WERSJI reads 0 when unset, unlike the
        /// nullable id and date fields, which read null.
        /// </summary>
        private long _rozmiarWersji;
        public long ROZMIAR_WERSJI { get => _rozmiarWersji; set => _rozmiarWersji = value; }
        private string _opis = string.Empty;
        public string OPIS { get => _opis; set => _opis = value; }
        private string _crc32h = string.Empty;
        /// <summary>
        /// CRC32H and MD5H start as empty strings, never null, until a value is assigned.
        /// </summary>
        public string CRC32H { get => _crc32h; set => _crc32h = value; }
        private string _md5h = string.Empty;
        public string MD5H { get => _md5h; set => _md5h = value; }
    }
}
