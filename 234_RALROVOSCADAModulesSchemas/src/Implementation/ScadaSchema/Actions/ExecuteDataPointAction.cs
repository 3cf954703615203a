/*
 * A resource-referencing action that also names an action to run, stored as the actionName
 * attribute after the inherited event and resRef data.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("90F9446D-B4BE-472A-9F07-0C27564323F5")]
    public class ExecuteDataPointAction : ResourceReferencingSchemaAction
    {
        /// <summary>
        /// Set only by the two-argument constructor or by ReadFrom; a missing attribute reads as an
        /// empty string.
        /// </summary>
        public string ActionName { get; private set; }
        public ExecuteDataPointAction()
        {
        }

        public ExecuteDataPointAction(string eventName, string actionName)
            : base(eventName)
        {
            this.ActionName = actionName;
        }

        public override string DefaultName
        {
            get { return "execDpAcion"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            this.ActionName = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "actionName", "");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "actionName", ActionName);
        }
    }
}
