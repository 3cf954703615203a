/*
 * A switch control and its states. SwitchState pairs an integer id with an optional child Control,
 * and Switch keeps an ordered list of states, an optional StateEvaluator and a ButtonStyle. Each
 * collector override runs the base Control version, then the evaluator, then every state's
 * control, skipping nulls, so data points used anywhere inside the switch are gathered. In the
 * variant with parent context, SetControlIds first receives the parent name and id by ref, and
 * whatever it leaves in them is passed to all of those calls. ReadFrom replaces the evaluator and
 * the state list with what it reads.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("C4534AEB-11A2-4DB9-8A33-475050A2C310")]
	public class SwitchState : IRalrovoSerializable
	{
		private const string SchemaNs = "http://dev.vendor.example/scada/schemas";

		/// <summary>
		/// Private setter: the id comes only from the constructor or ReadFrom.
		/// </summary>
		public int Id
		{
			get;
			private set;
		}

		public Control Control
		{
			get;
			set;
		}

		public SwitchState()
		{
		}

		public SwitchState(int id)
		{
			Id = id;
		}

		public string DefaultName
		{
			get
			{
				return "state";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
            Id = reader.ReadValueAsAttribute(SchemaNs, "id", 0);
            // The as cast gives null when the object read is not a Control; WriteTo then leaves
            // the control element out.
            Control = reader.ReadAbstractObject(SchemaNs, "control") as Control;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(SchemaNs, "id", Id);

			if (Control != null)
			{
				writer.WriteAbstractObject(SchemaNs, "control", Control);
			}
		}
	}

	[SerializationGuid("67081403-E3F2-48FB-AB03-2FE28F49ADC4")]
	public class Switch : Control
	{
		private const string SchemaNs = "http://dev.vendor.example/scada/schemas";

		private List<SwitchState> m_States;
		private StateEvaluator m_Evaluator;
		private ButtonStyle m_Style;

		public IEnumerable<SwitchState> States
		{
			get
			{
				// Returns the list itself rather than a read-only wrapper.
				return m_States;
			}
		}

		public StateEvaluator Evaluator
		{
			get
			{
				return m_Evaluator;
			}
			
			set
			{
				m_Evaluator = value;
			}
		}

		public ButtonStyle Style
		{
			get
			{
				return m_Style;
			}

			set
			{
				m_Style = value;
			}
		}

		public Switch()
		{
			// A new switch has no states until AddState or ReadFrom fills the list.
			m_States = new List<SwitchState>(2);
		}

		public void AddState(SwitchState state)
		{
			// No null or duplicate-id check is made; states keep the order they were added in.
			m_States.Add(state);
		}

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);

            if (m_Evaluator != null)
            {
                m_Evaluator.GetUsedDataPoints(result);
            }
            // The state loop runs even without an evaluator; a state whose Control is null
            // contributes nothing.
            foreach (var item in m_States)
            {
                if (item.Control != null)
                {
                    item.Control.GetUsedDataPoints(result);
                }
            }
        }

		internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);

            if (m_Evaluator != null)
            {
                m_Evaluator.GetDpPropertyReferences(result);
            }
            foreach (var item in m_States)
            {
                if (item.Control != null)
                {
                    item.Control.GetDpPropertyReferences(result);
                }
            }
		}

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            
            if (m_Evaluator != null)
            {
                m_Evaluator.FillDataOccurrences(dor);
            }
            
            foreach (var item in m_States)
            {
                if (item.Control != null)
                {
                    item.Control.FillDataOccurrences(dor);
                }
            }
        }

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // This runs before the base call, so the base, the evaluator and each state control
            // all receive the ids as SetControlIds leaves them.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);

            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Evaluator != null)
            {
                m_Evaluator.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            }

            foreach (var item in m_States)
            {
                if (item.Control != null)
                {
                    item.Control.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
                }
            }
        }

		public override string DefaultName
		{
			get
			{
				return "switch";
			}
		}

		public override void ReadFrom(IReader reader)
		{
            base.ReadFrom(reader);

            // A missing or non-StateEvaluator object leaves the evaluator null.
            m_Evaluator = reader.ReadAbstractObject(SchemaNs, "evaluator") as StateEvaluator;
            // Replaces the list the constructor built, dropping states added before the read.
            m_States = (List<SwitchState>)reader.ReadListOfObjects<SwitchState>(SchemaNs, "states");
			m_Style = reader.ReadValueAsElement(SchemaNs, "style", ButtonStyle.JalmeDorVision);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			if (m_Evaluator != null)
			{
				writer.WriteAbstractObject(SchemaNs, "evaluator", m_Evaluator);
			}

			if ((m_States != null) && (m_States.Count > 0))
			{
				writer.WriteListOfObjects(SchemaNs, "states", m_States);
			}
			// The style is always passed to the writer, with ButtonStyle.JalmeDorVision as the
			// default that matches ReadFrom.
			writer.WriteValueAsElement(SchemaNs, "style", m_Style, ButtonStyle.JalmeDorVision);
		}
	}
}
