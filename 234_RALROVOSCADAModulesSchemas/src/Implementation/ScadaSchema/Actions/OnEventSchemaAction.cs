/*
 * An action tied to a named event, such as the OnClick constant, which it stores as an event
 * attribute on top of SchemaAction's empty defaults.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("AD0075CB-193A-4FDD-85E5-0C685CD2A90A")]
    public class OnEventSchemaAction : SchemaAction
    {
        public const string OnClick = "onclick";

        /// <summary>
        /// The parameterless constructor leaves Event null, while the one-argument constructor
        /// rejects null, and ReadFrom yields an empty string when the attribute is missing.
        /// </summary>
        public string Event { get; private set; }
        public OnEventSchemaAction()
        {
        }
        /// <summary>
        /// Derived actions pass their event name through here, so none of them can be constructed
        /// with a null event.
        /// </summary>
        public OnEventSchemaAction(string eventName)
        {
            if (eventName == null)
                throw new ArgumentNullException("eventName");
            this.Event = eventName;
        }

        public override string DefaultName
        {
            get { return "onEventAction"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            this.Event = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "event", ""));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "event", this.Event);
        }
    }
}
