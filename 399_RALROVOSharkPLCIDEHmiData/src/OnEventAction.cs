/*
 * Base for event-driven actions. It adds an Event string, read and written as the event attribute
 * after whatever ActionBase serializes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class OnEventAction : ActionBase, IOnEventAction
    {
        public const string XML_ATTRIBUTE_event = "event";

        public string Event { get; set; }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Null is the default passed here, so an action saved without an event attribute loads
            // with Event set to null.
            Event = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_event, defaultValue: (string)null);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_event, Event);
        }
    }
}
