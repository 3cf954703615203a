/*
 * Evaluates a control's state with a script and records the data points and properties the script
 * refers to. References and state mappings are kept in lists that stay null until the first Add
 * call or until ReadFrom fills them. The collection and occurrence methods call the StateEvaluator
 * base first and then report each script reference through ResourceReference's URI parsing.
 * Serialization adds the script text, the popup flag and the two lists on top of the base default
 * state.
 */
using RALROVO.SCADA.Shared;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("B359CB2E-08FA-40B6-A873-1C975E85509F")]
	public class ScriptEvaluator : StateEvaluator
	{
		private string m_Script;
		private List<ScriptResourceReference> m_ResourceReferences;
		private List<ScriptStateToStateMapping> m_StateMappings;
		private bool m_DisablePopupWithReferences;

		#region properties

		public string Script
		{
			get { return m_Script; }
		}

		public IEnumerable<ScriptResourceReference> ResourceReferences
		{
			// Exposes a read-only wrapper, or an empty array when no reference was added, so
			// callers can enumerate without a null check.
			get { return m_ResourceReferences != null ? (IEnumerable<ScriptResourceReference>)m_ResourceReferences.AsReadOnly() : new ScriptResourceReference[0]; }
		}

		public IEnumerable<ScriptStateToStateMapping> StateMappings
		{
			get { return m_StateMappings != null ? (IEnumerable<ScriptStateToStateMapping>)m_StateMappings.AsReadOnly() : new ScriptStateToStateMapping[0]; }
		}

		#endregion properties
	 
		#region constructor

		public ScriptEvaluator()
			: this("", false)
		{
		}

		public ScriptEvaluator(string script, bool disablePopupWithReferences)
		{
			m_Script = script;
			m_DisablePopupWithReferences = disablePopupWithReferences;
		}

		#endregion constructor
	
		#region methods

		public void AddMapping(ScriptStateToStateMapping mapping)
		{
			if( m_StateMappings == null )
			{
				m_StateMappings = new List<ScriptStateToStateMapping>(1);
			}
			m_StateMappings.Add(mapping);
		}

		public void AddResourceReference(ResourceReference reference, string id, List<ScriptResourceReferenceState> states, string splitter)
		{
			AddResourceReference(reference, id, states, splitter, string.Empty);
		}

		/// <summary>
		/// Wraps the arguments in a ScriptResourceReference and appends it. Duplicates are not
		/// checked for.
		/// </summary>
		public void AddResourceReference(ResourceReference reference, string id, List<ScriptResourceReferenceState> states, string splitter, string refType)
		{
			if( m_ResourceReferences == null )
			{
				m_ResourceReferences = new List<ScriptResourceReference>(1);
			}
			m_ResourceReferences.Add(new ScriptResourceReference(reference, id, states, splitter, refType));
		}

		public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
		{
			base.GetUsedDataPoints(result);
			if( m_ResourceReferences != null )
			{
				foreach( ScriptResourceReference r in m_ResourceReferences )
				{
					// A dp URI and a prop URI give the same project and data point ids here, since
					// the property segment is ignored.
					result.AddUsedDp(r.Reference.GetReferencedProjectId(), r.Reference.GetReferencedDpId());
				}
			}
		}

		override internal void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);
			if (m_ResourceReferences != null)
			{
				foreach (ScriptResourceReference r in m_ResourceReferences)
				{
					string referencedPropertyName = r.Reference.GetReferencedPropertyName();
					if (referencedPropertyName == string.Empty)
					{
						result.AddUsedDpProperty(r.Reference.GetReferencedProjectId(), r.Reference.GetReferencedDpId(), "Output");
					}
					else
					{
						result.AddUsedDpProperty(r.Reference.GetReferencedProjectId(), r.Reference.GetReferencedDpId(), r.Reference.GetReferencedPropertyName());
					}
				}
			}
		}

		public override void FillDataOccurrences(DataOccurrencesRoot dor)
		{
			base.FillDataOccurrences(dor);
			if (m_ResourceReferences != null)
			{
				foreach (ScriptResourceReference r in m_ResourceReferences)
				{
					// This overload has no parent control, so it records the fixed name
					// "scriptEvaluator" and the id "-1".
					dor.AddDataOccurrence(r.Reference.GetReferencedProjectId(), r.Reference.GetReferencedDpId()
						, OccurrenceDataType.DataPoint, "scriptEvaluator", "-1");
				}
			}
		}

		public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
		{
			base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
			if (m_ResourceReferences != null)
			{
				foreach (ScriptResourceReference r in m_ResourceReferences)
				{
					dor.AddDataOccurrence(r.Reference.GetReferencedProjectId(), r.Reference.GetReferencedDpId()
						, OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
				}
			}
		}

		#endregion methods

		#region IRalrovoSerializable Members

		public override string DefaultName
		{
			get { return "scriptEval"; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// Element names and defaults must match WriteTo. The popup flag defaults to false, and
			// WriteTo also passes false as its default.
			m_Script = RALROVO.Core.Utility.StringHelper.InternSafe(reader.ReadValueAsElement<string>(ScadaConstants.CurrentNamespaceUri, "script", string.Empty));
			m_DisablePopupWithReferences = reader.ReadValueAsElement<bool>(ScadaConstants.CurrentNamespaceUri, "disPop", false);

			// Both lists are read without the item-name argument used elsewhere, matching the
			// two-argument WriteListOfObjects calls in WriteTo.
			m_ResourceReferences = (List<ScriptResourceReference>)reader.ReadListOfObjects<ScriptResourceReference>(ScadaConstants.CurrentNamespaceUri, "resRefs");
			m_StateMappings = (List<ScriptStateToStateMapping>)reader.ReadListOfObjects<ScriptStateToStateMapping>(ScadaConstants.CurrentNamespaceUri, "map");
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer); 
			writer.WriteValueAsElement<string>(ScadaConstants.CurrentNamespaceUri, "script", m_Script);
			writer.WriteValueAsElement<bool>(ScadaConstants.CurrentNamespaceUri, "disPop", m_DisablePopupWithReferences, false);
			// Empty lists are skipped the same way as null lists, so after a round trip an empty
			// list may come back in whatever form the reader gives for a missing element.
			if (m_ResourceReferences != null && m_ResourceReferences.Count > 0)
			{
				writer.WriteListOfObjects(ScadaConstants.CurrentNamespaceUri, "resRefs", m_ResourceReferences);
			}
			if (m_StateMappings != null && m_StateMappings.Count > 0)
			{
				writer.WriteListOfObjects(ScadaConstants.CurrentNamespaceUri, "map", m_StateMappings);
			}
		}
		#endregion

	}
}
