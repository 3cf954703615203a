/*
 * Defines the serializable base for state evaluators, which carry a default state and have empty
 * virtual hooks for reporting used data points, property references and data occurrences.
 * ResourceReferencingEvaluator fills in those hooks for a single optional ResourceReference. Every
 * override calls its base first, so subclasses add their own entries after the ones above them in
 * the hierarchy. Serialization writes "defaultState" first, and subclasses add their own data
 * after it.
 */
using RALROVO.SCADA.Shared;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SCADA.Shared.Data;
using System;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("FAD3F323-79C2-4138-B845-D4FA2D51685A")]
	public abstract class StateEvaluator : IRalrovoSerializable
	{
		#region properties

		/// <summary>
		/// Stored as attribute "defaultState" and read back as 0 when missing.
		/// </summary>
		public int DefaultState
		{
			get;
			set;
		}

		#endregion properties

		#region methods

		public StateEvaluator()
		{
		}

		/// <summary>
		/// Does nothing here; subclasses override it to add their references to the result.
		/// </summary>
		virtual public void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
		{
		}

		virtual internal void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
		}

		virtual public void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
		{
		}

		virtual public void FillDataOccurrences(DataOccurrencesRoot dor)
		{
		}

		#endregion methods

		#region IRalrovoSerializable Members

		virtual public string DefaultName
		{
			get { return "stateEvaluator"; }
		}

		/// <summary>
		/// Taken from the SerializationGuid of the runtime type, so each subclass reports its own
		/// GUID.
		/// </summary>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		virtual public void ReadFrom(IReader reader)
		{
			DefaultState = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "defaultState", 0);
		}
		virtual public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "defaultState", DefaultState);
		}
		#endregion
	}

	/// <summary>
	/// Adds one resource reference to the evaluator. Every hook and the serialization skip it while
	/// it is null.
	/// </summary>
	public abstract class ResourceReferencingEvaluator : StateEvaluator
	{
		private ResourceReference m_Reference;
		public ResourceReference Reference
		{
			get { return m_Reference; }
			set { m_Reference = value; }
		}

		public ResourceReferencingEvaluator()
		{
		}

		public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
		{
			base.GetUsedDataPoints(result);
			if( m_Reference != null )
			{
				result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
			}
		}

		override internal void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);
			if (m_Reference != null)
			{
				// Passes the property name as parsed, so a data point reference adds an empty name
				// here, unlike ScriptEvaluator, which substitutes "Output".
				result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), m_Reference.GetReferencedPropertyName());
			}
		}

		public override void FillDataOccurrences(DataOccurrencesRoot dor)
		{
			base.FillDataOccurrences(dor);
			if (m_Reference != null)
			{
				// With no parent control, this records the fixed name
				// "resourceReferencingEvaluator" and the id "-1".
				dor.AddDataOccurrence(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId()
					, OccurrenceDataType.DataPoint, "resourceReferencingEvaluator", "-1");
			}
		}

		public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
		{
			base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
			if (m_Reference != null)
			{
				dor.AddDataOccurrence(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId()
					, OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// Passes the current reference as the third argument, in the position where the other
			// reads in these files pass a default value.
			m_Reference = reader.ReadObject<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "resRef",m_Reference);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			// A null reference writes no "resRef" element at all.
			if( m_Reference != null )
			{
				writer.WriteObject(ScadaConstants.CurrentNamespaceUri, "resRef", m_Reference);
			}
		}
	}
}
