/*
 * Identifies a Splc data point by Guid, with an optional name and an epoch flag, and persists
 * these three fields as attributes. The static Guids mark built-in diagnostic points that
 * SplcNativeDriver fills from its own state instead of reading them from the device.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	[SerializationGuidAttribute("147050AE-0BED-417A-8135-0D0B54CA063A")]
	public struct SplcElementAddr : IRalrovoSerializable
	{
	public Guid Id;
	public bool DateTimeIsEpoch; //default is false
	public String Name; // default is null
	/// <summary>
	/// SplcNativeDriver.ProcessDiagnosticsGroup compares element Ids against these values. Two of
	/// them (connected and logged-in) report the same login flag as a third.
	/// </summary>
	public static readonly Guid DiagnosticConnectedGUID = new Guid("A75B3D61-1FBA-4965-8813-FB21BF8E687B");
	public static readonly Guid DiagnosticTestGUID = new Guid("C338F5E1-137C-4a0f-8555-7505043FEAB7");
	public static readonly Guid DiagnosticLoggedInGUID = new Guid("17CF2A28-4AF5-4d38-B505-71BB2721CB17");
	public static readonly Guid DiagnosticConnectedOnlyGUID = new Guid("E521D5D9-67CB-49f7-B102-A2DFC887BB17");
	public static readonly Guid DiagnosticLastRequestReceivedValuesGUID = new Guid("FD1318CC-1F8C-450d-B69E-23AF9737AAD5");
	public static readonly Guid DiagnosticLastSuccessfullRequestTimeGUID = new Guid("CD77B18D-90E0-4817-A81E-3F8A0F1EA396");
	public static readonly Guid DiagnosticLastRequestAttemptTimeGUID = new Guid("60EBAD23-1483-4344-9B3D-FB2A5D6F2D34");

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "splcAddr"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom( IReader reader )
		{
			// Absent attributes give Guid.Empty, an empty name rather than the field default of
			// null, and false.
			Id = reader.ReadValueAsAttribute<Guid>("http://dev.example/rt2com", "id", Guid.Empty);
			Name = reader.ReadValueAsAttribute<string>("http://dev.example/rt2com", "n", string.Empty);
			DateTimeIsEpoch = reader.ReadValueAsAttribute<bool>("http://dev.example/rt2com", "dtepoch", false);
		}

		public void WriteTo( IWriter writer )
		{
			writer.WriteValueAsAttribute<Guid>("http://dev.example/rt2com", "id", Id);
			writer.WriteValueAsAttribute<string>("http://dev.example/rt2com", "n", Name);
			writer.WriteValueAsAttribute<bool>("http://dev.example/rt2com", "dtepoch", DateTimeIsEpoch, false);
		}

		#endregion
	}
}
