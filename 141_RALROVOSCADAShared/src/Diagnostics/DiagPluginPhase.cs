namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// Various phases of the project's diagnostics that the plugin status can be placed at.
	/// </summary>
    public enum DiagPluginPhase
	{
		/// <summary>
		/// Nothing.
		/// </summary>
        None,

		/// <summary>
		/// The <c>Plugin.Prepare</c> phase check (RALROVO.Plugin.SCADA.Plugin.IRalrovoPlugin.Prepare).
		/// </summary>
        Prepared,

		/// <summary>
		/// The <c>Plugin.Init</c> phase cheker (RALROVO.Plugin.SCADA.Plugin.IRalrovoPlugin.Init).
		/// </summary>
        Inited,

		/// <summary>
		/// The <c>Plugin.Start</c> phase check (RALROVO.Plugin.SCADA.Plugin.IRalrovoPlugin.Start).
		/// </summary>
        Started,

		/// <summary>
		/// The <c>Plugin.Eval</c> phase check (RALROVO.Plugin.SCADA.Plugin.IRalrovoPlugin.Eval).
		/// </summary>
        Eval,
	}
}
