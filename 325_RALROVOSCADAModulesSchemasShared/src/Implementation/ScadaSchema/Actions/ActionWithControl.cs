/*
 * Binds one control to an event-triggered schema action, so that the control goes with the action
 * through data-point collection and serialization. Each of the four query methods lets the base
 * action add to the shared result first, then passes the same result object to the control when
 * one is set. Reading restores the control after the base action's fields. Writing leaves the
 * control out when it is null.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("D3F18EA7-C352-437D-81AC-18F0A2B5F716")]
    public class ActionWithControl : OnEventSchemaAction
    {
        /// <summary>
        /// May be null. Every method below checks it before forwarding, and WriteTo then writes no
        /// control element.
        /// </summary>
        public Control Control { get; set; }
        #region ctor
        /// <summary> 
        ///     Initializes a new instance of the <see cref="ActionWithControl"/> class.</summary>
        public ActionWithControl()
        {
        }  

        /// <summary> 
        ///     Initializes a new instance of the <see cref="ActionWithControl"/> class.</summary>
        /// <param name="eventName">Name of the event.</param>
        public ActionWithControl(string eventName)
            : base(eventName)
        { }
        #endregion

        #region Overrides of SchemaAction

        /// <summary> Gets the used data points. </summary>
        /// <param name="result">result</param>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);
            if (Control != null)
                Control.GetUsedDataPoints(result);
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);
            if (Control != null)
                Control.GetDpPropertyReferences(result);
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (Control != null)
                Control.FillDataOccurrences(dor);
        }

        /// <summary>
        /// No control IDs are set here, unlike Switch and Text, so the parent name and ID reach the
        /// control unchanged.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (Control != null)
                Control.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
        }

        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return "actionWithControl"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The stored data decides the concrete type of the abstract object. The direct cast
            // passes null through but throws if a non-null object read is not a Control.
            Control = (Control)reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/schemas", "control", new object[1]);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Nothing is written when Control is null, so a stored action may carry no control
            // element at all.
            if (Control != null)
                writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/schemas", "control", Control);
        }

        #endregion
    }
}
