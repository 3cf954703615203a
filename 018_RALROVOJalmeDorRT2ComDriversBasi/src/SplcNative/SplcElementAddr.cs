/*
 * Identifies the remote element that a configured read or write element maps to, using a GUID, a
 * name and a flag for epoch date-time values. The struct persists those three fields as
 * attributes, and ReadFrom and WriteTo use the same keys, so a value written by one is read back
 * by the other. A set of fixed GUIDs marks diagnostic elements, which SplcNativeDriver answers
 * from its own counters rather than from the device.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    /// <summary>
    /// Address (unambigous identificator) which project specific SPLC element should be mapped to
    /// </summary>
    [SerializationGuid("147050AE-0BED-417A-8135-0D0B54CA063A")]
    public struct SplcElementAddr : IRalrovoSerializable
    {
        /// <summary>
        /// Diagnostic IDs. SplcNativeDriver.ProcessDiagnosticsGroup compares each element's Id
        /// against these, and it reports the Connected, LoggedIn and ConnectedOnly IDs alike as the
        /// login state.
        /// </summary>
        static public readonly Guid DiagnosticConnectedGUID = new Guid("A75B3D61-1FBA-4965-8813-FB21BF8E687B");
        static public readonly Guid DiagnosticTestGUID = new Guid("C338F5E1-137C-4a0f-8555-7505043FEAB7");
        static public readonly Guid DiagnosticLoggedInGUID = new Guid("17CF2A28-4AF5-4d38-B505-71BB2721CB17");
        static public readonly Guid DiagnosticConnectedOnlyGUID = new Guid("E521D5D9-67CB-49f7-B102-A2DFC887BB17");
        static public readonly Guid DiagnosticLastRequestReceivedValuesGUID = new Guid("FD1318CC-1F8C-450d-B69E-23AF9737AAD5");
        static public readonly Guid DiagnosticLastSuccessfullRequestTimeGUID = new Guid("CD77B18D-90E0-4817-A81E-3F8A0F1EA396");
        static public readonly Guid DiagnosticLastRequestAttemptTimeGUID = new Guid("60EBAD23-1483-4344-9B3D-FB2A5D6F2D34");
        
        /// <summary>GUID for the desired project element</summary>
        public Guid Id;
        /// <summary>Name for the desired project element</summary>
        public string Name;
        /// <summary>Indicates whether date time values of the element are given as epoch time</summary>
        public bool DateTimeIsEpoch;

        public string DefaultName { get { return "splcAddr"; } }

        public Guid TypeId
        {
            // Reads the GUID from the SerializationGuid attribute on the runtime type, so for this
            // struct it returns the ID declared above the struct.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // If an attribute is missing, the field falls back to Guid.Empty, an empty name or
            // false.
            Id = reader.ReadValueAsAttribute<Guid>("http://schemas.example/rt2com", "id", Guid.Empty);
            Name = reader.ReadValueAsAttribute<string>("http://schemas.example/rt2com", "n", String.Empty);
            DateTimeIsEpoch = reader.ReadValueAsAttribute<bool>("http://schemas.example/rt2com", "dtepoch", false);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>("http://schemas.example/rt2com", "id", Id);
            writer.WriteValueAsAttribute<string>("http://schemas.example/rt2com", "n", Name);
            // Unlike the other two attributes, dtepoch is written with false as an extra argument,
            // which is the same value ReadFrom falls back to when the attribute is absent.
            writer.WriteValueAsAttribute<bool>("http://schemas.example/rt2com", "dtepoch", DateTimeIsEpoch, false);
        }
    }
}
