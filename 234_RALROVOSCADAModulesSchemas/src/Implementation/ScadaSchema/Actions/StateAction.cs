/*
 * Pairs an integer state with a nested action and forwards every query to that action when it is
 * present. Serialization writes the state attribute and then the action as a type-tagged child, so
 * nesting can go to any depth.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("D40DF893-25F4-4980-A1D3-9557F6CE7ED9")]
    public class StateAction : SchemaAction
    {
        #region Properties
        /// <summary>
        /// Reads as -1 when the state attribute is missing.
        /// </summary>
        public int State { get; set; }
        public SchemaAction Action { get; set; }
        #endregion

        #region Constructors
        public StateAction()
        {
        }

        public StateAction(int state, SchemaAction action)
        {
            this.State = state;
            this.Action = action;
        }
        #endregion

        #region SchemaAction Members
        /// <summary>
        /// Skips the base call, which is empty in SchemaAction, unlike the FillDataOccurrences
        /// overrides below.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            if (this.Action != null)
                this.Action.GetUsedDataPoints(result);
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            if (this.Action != null)
                this.Action.GetDpPropertyReferences(result);
        }
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (this.Action != null)
                this.Action.FillDataOccurrences(dor);
        }
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (this.Action != null)
                this.Action.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
        }
        #endregion

        #region IRalrovoSerializable Members

        public override string DefaultName
        {
            get { return "stateAction"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            this.State = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "state", -1);
            // The as cast leaves Action null instead of throwing when the stored object is not a
            // SchemaAction.
            this.Action = reader.ReadAbstractObject("http://dev.vendor.example/scada/schemas", "action") as SchemaAction;
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "state", this.State);
            // A null action writes no action element, so only the state attribute is stored.
            if (this.Action != null)
                writer.WriteAbstractObject("http://dev.vendor.example/scada/schemas", "action", this.Action);
        }

        #endregion
    }
}
