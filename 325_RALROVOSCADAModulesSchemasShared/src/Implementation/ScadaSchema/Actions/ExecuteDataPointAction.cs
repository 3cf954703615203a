using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    /// <summary> Class ExecuteDataPointAction. 
    /// Schema action that execute a data point action
    /// </summary>
    [SerializationGuid("90F9446D-B4BE-472A-9F07-0C27564323F5")]
    public class ExecuteDataPointAction : ResourceReferencingSchemaAction
    {
        /// <summary> Gets the name of the action to execute</summary>
        /// <value>The name of the action.</value>
        public string ActionName { get; private set; }

        #region ctor

        /// <summary> 
        ///     Initializes a new instance of the <see cref="ExecuteDataPointAction"/> class.</summary>
        public ExecuteDataPointAction()
        {
        }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="ExecuteDataPointAction"/> class.</summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="actionName">Name of the action to execute</param>
        public ExecuteDataPointAction(string eventName, string actionName)
            : base(eventName)
        {
            ActionName = actionName;
        }
        #endregion

      

        #region Serialization

        public override string DefaultName
        {
            // The element name is spelled "execDpAcion" in the files already saved, so changing it
            // would stop them from being read.
            get { return "execDpAcion"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing action name reads as an empty string, while a default-built action writes
            // a null ActionName.
            ActionName = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "actionName", "");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "actionName", ActionName);
        }

        #endregion
    }
}
