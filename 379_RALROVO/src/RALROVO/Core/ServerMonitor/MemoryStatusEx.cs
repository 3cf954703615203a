namespace RALROVO.Core.ServerMonitor
{
    /// <summary>
    /// Informace o stavu paměti
    /// </summary>
    public struct MemoryStatusEx
    {
        /// <summary>
        /// Velikost struktury
        /// </summary>
        public uint dwLength;
        /// <summary>
        /// Využití paměti v procentech
        /// </summary>
        public uint dwMemoryLoad;
        /// <summary>
        /// Celkové fizické paměti (v bajtech)
        /// </summary>
        public ulong ullTotalPhys;
        /// <summary>
        /// Dostupné fizické paměti (v bajtech)
        /// </summary>
        public ulong ullAvailPhys;
        /// <summary>
        /// Celkové stránkovací paměti (v bajtech)
        /// </summary>
        public ulong ullTotalPageFile;
        /// <summary>
        /// Dostupné stránkovací paměti (v bajtech)
        /// </summary>
        public ulong ullAvailPageFile;
        /// <summary>
        /// Celkové virtuální paměti (v bajtech)
        /// </summary>
        public ulong ullTotalVirtual;
        /// <summary>
        /// Dostupné virtuální paměti (v bajtech)
        /// </summary>
        public ulong ullAvailVirtual;
        /// <summary>
        /// Dostupné rozšířené virtuální paměti (v bajtech)
        /// </summary>
        public ulong ullAvailExtendedVirtual;
    }
}
