/*
 * A set-value action that holds a string value; it adds only its own element name and
 * serialization GUID, and inherits all reading and writing.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("D69ABC2A-29D2-42E6-9DC4-168D3112567E")]
    public class AlarmPointSetValueAction : SetValueAction<string>
    {
        public new const string XML_ELEMENT_alarmPointSetValueAction = "alarmPointSetValueAction";

        public override string DefaultName => XML_ELEMENT_alarmPointSetValueAction;
    }
}
