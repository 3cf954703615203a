/*
 * A switch control holds an ordered list of states, each of which may point at a child control,
 * plus an optional state evaluator and a button style. Each traversal (used data points, property
 * references, data occurrences) runs the base control first, then the evaluator, then every
 * state's control, all feeding one shared result object. The parent-aware occurrence overload
 * calls SetControlIds first, so everything after it receives the name and ID left by that call.
 * Serialization stores the evaluator, states and style in that order, and skips an absent
 * evaluator or an empty state list.
 */
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("67081403-E3F2-48FB-AB03-2FE28F49ADC4")]
    public class Switch : Control
    {
        #region ctor
        /// <summary> 
        ///     Initializes a new instance of the <see cref="Switch"/> class.</summary>
        public Switch()
        {
            // Capacity two only presizes the list. AddState can append any number of states.
            m_States = new List<SwitchState>(2);
        }  
        #endregion

        #region fields

        /// <summary>
        /// ReadFrom replaces this list wholesale, so states added earlier through AddState are
        /// dropped when the switch is read.
        /// </summary>
        List<SwitchState> m_States;
        /// <summary>
        /// Null means no evaluator. Every traversal and WriteTo skip it then.
        /// </summary>
        StateEvaluator m_Evaluator;
        ButtonStyle m_Style;
        #endregion

        #region properties

        /// <summary> Gets the states. </summary>
        /// <value> The states. </value>
        public IEnumerable<SwitchState> States
        {
            // Returns the internal list itself, not a copy, typed only as an enumerable.
            get { return m_States; }
        }

        /// <summary> Gets or sets the evaluator. </summary>
        /// <value> The evaluator. </value>
        public StateEvaluator Evaluator
        {
            get { return m_Evaluator; }
            set { m_Evaluator = value; }
        }

        /// <summary> Gets or sets the button style.</summary>
        /// <value> The button style.</value>
        public ButtonStyle Style
        {
            get { return m_Style; }
            set { m_Style = value; }
        }
        #endregion


        
        #region Methods

        /// <summary> 
        ///     Adds the specified state.</summary>
        /// <param name="state">The state.</param>
        public void AddState(SwitchState state)
        {
            // The state is appended as given, with no check of its Id against existing states. The
            // order of addition is the order used in traversal and writing.
            m_States.Add(state);
        }
        #endregion

    

        #region Overrides of Control

        /// <summary> Gets the used data points. </summary>
        /// <param name="result">result</param>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);
            if (m_Evaluator != null)
                m_Evaluator.GetUsedDataPoints(result);
            // States without a control are skipped. A state that has only an Id adds nothing to
            // the result.
            foreach (var state in m_States)
            {
                if (state.Control != null)
                    state.Control.GetUsedDataPoints(result);
            }
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);

            if (m_Evaluator != null)
                m_Evaluator.GetDpPropertyReferences(result);

            foreach (var state in m_States)
            {
                if (state.Control != null)
                {
                    state.Control.GetDpPropertyReferences(result);
                }
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            if (m_Evaluator != null)
                m_Evaluator.FillDataOccurrences(dor);

            foreach (var state in m_States)
            {
                if (state.Control != null)
                    state.Control.FillDataOccurrences(dor);
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // This runs before the base call so that the base, the evaluator and every state
            // control all use the name and ID as SetControlIds leaves them through the ref
            // parameters.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Evaluator != null)
                m_Evaluator.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            foreach (var state in m_States)
            {
                if (state.Control != null)
                    state.Control.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            }
        }

        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return "switch"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The as cast turns a result that is not a StateEvaluator into null instead of
            // throwing.
            m_Evaluator = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/schemas", "evaluator") as StateEvaluator;
            // Overwrites the constructor's list with whatever the reader returns. The direct cast
            // throws if that collection is not a List of SwitchState.
            m_States = (List<SwitchState>)reader.ReadListOfObjects<SwitchState>("http://dev.jalmedor.eu/scada/schemas", "states");
            // This default must stay equal to the one passed in WriteTo. Otherwise a switch saved
            // with the default style would read back with a different style.
            m_Style = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/schemas", "style", ButtonStyle.JalmeDorVision);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (m_Evaluator != null)
                writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/schemas", "evaluator", m_Evaluator);
            // An empty list is not written, so a switch with no states is stored without any
            // states element.
            if (m_States != null && m_States.Count > 0)
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/schemas", "states", m_States);
            // The style is written only when it differs from the JalmeDorVision default, and a
            // missing element reads back as that same default.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "style", m_Style, ButtonStyle.JalmeDorVision);
        }

        #endregion
    }

}
