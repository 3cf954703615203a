/*
 * Extends an on-event action with one embedded Control. Each query runs the base chain and then
 * the same query on the control, so the control's data points are reported through the action.
 * Serialization appends the control as a type-tagged child after the base attributes.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Modules.Schemas.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("D3F18EA7-C352-437D-81AC-18F0A2B5F716")]
    public class ActionWithControl : OnEventSchemaAction
    {
        #region Properties
        public Control Control { get; set; }
        #endregion

        #region Constructor(s)
        public ActionWithControl()
        {
        }

        public ActionWithControl(string eventName)
            : base(eventName)
        {
        }

        #endregion

        #region SchemaAction Members

        /// <summary>
        /// Neither OnEventSchemaAction nor SchemaAction adds anything here, so in practice the
        /// result comes only from the Control.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
 	        base.GetUsedDataPoints(result);
            if (this.Control != null)
                this.Control.GetUsedDataPoints(result);
        }
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);
            if (this.Control != null)
                this.Control.GetDpPropertyReferences(result);
        }
        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (this.Control != null)
                this.Control.FillDataOccurrences(dor);
        }
        /// <summary>
        /// Passes the caller's parent control name and id through unchanged, so the control's
        /// occurrences are attributed to that parent.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (this.Control != null)
                this.Control.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
        }
        #endregion

        #region IRalrovoSerializable Members
        public override string DefaultName
        {
            get { return "actionWithControl"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The direct cast throws InvalidCastException if the stored object is not a Control.
            this.Control = (Control)reader.ReadAbstractObject("http://dev.vendor.example/scada/schemas", "control", new object[1]);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // A null Control writes no control element.
            if (this.Control != null)
                writer.WriteAbstractObject("http://dev.vendor.example/scada/schemas", "control", Control);
        }
        #endregion
    }
}
