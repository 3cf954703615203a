namespace RALROVO.SCADA.Shared
{
    using System.Text.Json.Serialization;
	using RALROVO.Service.Shared.Rest;
	using RALROVO.Service.Shared.Rest.V3;
	using RALROVO.Service.Shared.SerializationStj;

	#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

	/// <summary>
	/// Static class used as index in arrays on many places for class AmTimeSpanInputOutputAlarmSettingsData.
	/// </summary>
	public static class AmTimeSpanInputOutputAlarmSettingsData_Def
	{
		/// <summary>
		/// The time-span settings use the same property names and indices as the analog settings
		/// (lAlr, hAlr, lAlrAct, hAlrAct at 0 to 3), so JSON shaped alike maps to the same
		/// positions. Any change to the indices must be made in both places.
		/// </summary>
		public const string Name = "AmTimeSpanInputOutputAlarmSettingsData";
		//
		// Public constants for names (useful when searching usage in code).
		//
		public const int LAlr_Index = 0;
		public const string LAlr_JsonName = "lAlr";
		public const int HAlr_Index = 1;
		public const string HAlr_JsonName = "hAlr";
		public const int LAlrAct_Index = 2;
		public const string LAlrAct_JsonName = "lAlrAct";
		public const int HAlrAct_Index = 3;
		public const string HAlrAct_JsonName = "hAlrAct";
		/// <summary>
		/// Dictionary mapping names to property index.
		/// </summary>
		public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, int> Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, int>(new System.Collections.Generic.Dictionary<string, int>()
		{
			{ "lAlr", 0 },
			{ "hAlr", 1 },
			{ "lAlrAct", 2 },
			{ "hAlrAct", 3 },
		});
	}
}
