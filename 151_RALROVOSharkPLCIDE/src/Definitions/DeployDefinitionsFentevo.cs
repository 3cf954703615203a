namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// These are const, so the values are compiled into every assembly that uses them. A bump only
    /// reaches those assemblies after they are rebuilt.
    /// </summary>
    public static class DeployDefinitionsFentevo
    {
        /// <summary>
        /// Aktuální verze TLV-ExeImage sekce popisující konfiguraci MTU CAN kanálu.
        /// </summary>
        public const byte ExecutableImageFentevoMtuSectionVersion = 1;

        /// <summary>
		/// Aktuální verze TLV-ExeImage sekce popisující konfiguraci FenteVo komunikačního serveru.
		/// </summary>
		public const byte ExecutableImageFenteVoServerDriverSectionVersion = 3;

        /// <summary>
		/// Aktuální verze TLV-ExeImage sekce popisující konfiguraci Udp kanálu, přidavá podporu pro lokální naslouchací port.
		/// </summary>
		public const byte ExecutableImageUdpChannelSectionVersion_WithLocalPortListeningSupport = 2;
    }
}
