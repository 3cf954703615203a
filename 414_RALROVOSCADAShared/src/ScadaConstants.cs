namespace RALROVO.SCADA.Shared {
	/// <summary>
	/// Shared identifiers for SCADA sources and the key used to request SCADA permissions.
	/// </summary>
	public static class ScadaConstants
	{
		public const string SourceType = "SCADA";
		public const string ScadaExternalPermissonsKey = "Scada";
		/// <summary>The namespace the schema controls' evaluators and references are written in (the schemas file's).</summary>
		public const string CurrentNamespaceUri = "http://dev.jalmedor.eu/scada/schemas";
	}
}
