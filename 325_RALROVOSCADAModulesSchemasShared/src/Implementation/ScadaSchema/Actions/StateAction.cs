/*
 * Pairs a state number with another schema action and forwards every data-point and occurrence
 * query to that inner action. Nested StateActions therefore resolve down to the innermost action.
 * The state is stored as an attribute and the inner action as an abstract child whose concrete
 * type comes from the stored data.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions
{
    [SerializationGuid("D40DF893-25F4-4980-A1D3-9557F6CE7ED9")]
    public class StateAction : SchemaAction
    {
        public int State
        {
            get;
            set;
        }

        public SchemaAction Action
        {
            get;
            set;
        } = null;

        public StateAction()
        {
        }

        public StateAction(int state, SchemaAction action)
        {
            State = state;
            Action = action;
        }

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            if (Action != null)
            {
                Action.GetUsedDataPoints(result);
            }
        }


        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            if (Action != null)
            {
                Action.GetDpPropertyReferences(result);
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            // SchemaAction's versions are empty, so the base calls add nothing and the inner
            // action does all the reporting.
            base.FillDataOccurrences(dor);

            if (Action != null)
            {
                Action.FillDataOccurrences(dor);
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (Action != null)
            {
                // The inner action receives the same parent control name and id, so its
                // occurrences are labelled with that control.
                Action.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            }
        }


        public override string DefaultName => "stateAction";

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing state attribute reads as -1. A stored object that is not a SchemaAction
            // leaves Action null through the as cast.
            State = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "state", -1);
            Action = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/schemas", "action") as SchemaAction;
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // The state is written even when Action is null, so a bare state survives a save and
            // load.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "state", State);

            if (Action != null)
            {
                writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/schemas", "action", Action);
            }
        }
    }
}
