/*
 * Value type holding a layer name, a PlanningStatValueType and a value string. It is serialized as
 * three attributes in the SCADA_BASIC_PROPS namespace. Clone returns a field-by-field copy, and
 * because strings are immutable the copy shares nothing that can change.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {
    [SerializationGuid("4D804560-CA17-478F-8FBF-044FA7A7FB44")]
    public struct PlanningCalendarStatSettingsValue : IRalrovoSerializable {
        public string LayerName;

	    public PlanningStatValueType Type;

	    public string Value;

        public PlanningCalendarStatSettingsValue(string layerName, PlanningStatValueType type, string value) {
	        LayerName = layerName;
	        Type = type;
	        Value = value;
        }

        public PlanningCalendarStatSettingsValue Clone() {
            // The unassigned local is valid only because all three fields are assigned before it
            // is returned. A field added to the struct must also be copied here, or this no longer
            // compiles.
            PlanningCalendarStatSettingsValue result;

            // Copy data
            result.LayerName = LayerName;
	        result.Type = Type;
	        result.Value = Value;

            return result;
        }

        #region IRalrovoSerializable sub-class codec implementation
        public string DefaultName {
            get { return "PlanningCalendarStatSettingsValue"; }
        }

        public void ReadFrom(IReader reader) {
	        // Attribute names must match those in WriteTo: "layerName", "type" and "value".
	        LayerName = reader.ReadValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "layerName", "");
	        Type = reader.ReadValueAsAttribute<PlanningStatValueType>(SerializationNamespaces.SCADA_BASIC_PROPS, "type", PlanningStatValueType.Value);
	        Value = reader.ReadValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "value", "");
        }

        public System.Guid TypeId {
            // Taken from the SerializationGuid attribute on this struct.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer) {
	        writer.WriteValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "layerName", LayerName);
	        writer.WriteValueAsAttribute<PlanningStatValueType>(SerializationNamespaces.SCADA_BASIC_PROPS, "type", Type);
	        writer.WriteValueAsAttribute<string>(SerializationNamespaces.SCADA_BASIC_PROPS, "value", Value);
        }
        #endregion
    }
}
