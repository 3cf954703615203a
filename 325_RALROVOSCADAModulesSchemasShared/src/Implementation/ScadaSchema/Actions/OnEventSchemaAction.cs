using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    /// <summary> Base class for actions that can be executed on <see cref="Event"/> </summary>
    [SerializationGuid("AD0075CB-193A-4FDD-85E5-0C685CD2A90A")]
    public class OnEventSchemaAction : SchemaAction
    {
        /// <summary>
        /// The event name for click handlers; events read back are interned and compared as plain
        /// strings.
        /// </summary>
        public const string OnClick = "onclick"; 
        /// <summary> Gets the event.</summary>
        /// <value> The event.</value>
        public string Event { get; private set; }
        #region ctor

        /// <summary> 
        ///     Initializes a new instance of the <see cref="OnEventSchemaAction"/> class.</summary>
        public OnEventSchemaAction()
        {
        }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="OnEventSchemaAction"/> class.</summary>
        /// <param name="eventName">Name of the event.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are
        ///                                                null.</exception>
        public OnEventSchemaAction(string eventName)
        {
            // Only the constructor that takes a name rejects null; the default constructor leaves
            // Event null until ReadFrom runs.
            if (eventName == null)
                throw new ArgumentNullException("eventName");

            Event = eventName;
        }
        #endregion

      
        

        #region Serialization

        public override string DefaultName
        {
            get { return "onEventAction"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Event = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/schemas", "event", "").InternSafe();
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "event", Event);
        }

        #endregion
    }
}
