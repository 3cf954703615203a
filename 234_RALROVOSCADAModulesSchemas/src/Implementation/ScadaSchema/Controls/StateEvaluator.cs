/*
 * Abstract base for state evaluators such as the one a Switch holds. It keeps one integer,
 * DefaultState, stored as the "defaultState" attribute. It also gives empty virtual hooks for the
 * data point, property and occurrence collectors, which subclasses extend after calling the base.
 * TypeId is the Guid GetTypeGuid returns for the runtime type, so each subclass reports its own.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using RALROVO.SCADA.Modules.Occurrences.Implementation.OccurrencesRoot.OccurrenceData;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("FAD3F323-79C2-4138-B845-D4FA2D51685A")]
	public abstract class StateEvaluator : IRalrovoSerializable
	{
		/// <summary>
		/// Protected so the evaluator subclasses write their own fields into this same namespace.
		/// </summary>
		protected const string SchemaNs = "http://dev.vendor.example/scada/schemas";

		public int DefaultState { get; set; }

		public StateEvaluator()
		{
		}

		public virtual void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
		{

		}

		internal virtual void GetDpPropertyReferences(AllPropertiesInSchema result)
		{

		}

        public virtual void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {

        }

        public virtual void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor)
        {

        }

		public virtual string DefaultName
		{
			get
			{
				return "stateEvaluator";
			}
		}

		public Guid TypeId
		{
			get 
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public virtual void ReadFrom(IReader reader)
		{
			DefaultState = reader.ReadValueAsAttribute(SchemaNs, "defaultState", 0);
		}

		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(SchemaNs, "defaultState", DefaultState);
		}
	}
}
