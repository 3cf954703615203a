/*
 * Script-based state evaluator: it holds script text, a flag for disabling popups, a list of
 * script resource references and a list of state mappings. The two lists start null. They are
 * created on the first AddResourceReference or AddMapping call, or replaced by ReadFrom, and the
 * public getters hide the null by returning empty arrays. Every reference in the list is reported
 * to the data point, property and occurrence collectors after the base StateEvaluator call.
 * WriteTo leaves out either list when it is null or empty.
 */
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Occurrences.Implementation.OccurrencesRoot.OccurrenceData;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("B359CB2E-08FA-40B6-A873-1C975E85509F")]
    public class ScriptEvaluator : StateEvaluator
    {
        /// <summary>
        /// Set only by the constructor or ReadFrom; Script has no setter.
        /// </summary>
        private string m_Script;
        /// <summary>
        /// Null until the first AddResourceReference call or a read; all collectors skip it while
        /// null.
        /// </summary>
        private List<ScriptResourceReference> m_ResourceReferences;
        /// <summary>
        /// Stays null until the first AddMapping call or a read. The getter below returns an empty
        /// sequence while it is null.
        /// </summary>
        private List<ScriptStateToStateMapping> m_StateMappings;
        private bool m_DisablePopupWithReferences;

        public string Script
        {
            get 
            {
                return m_Script;
            }
        }

        /// <summary>
        /// Returns an empty sequence while m_ResourceReferences is still null.
        /// </summary>
        public IEnumerable<ScriptResourceReference> ResourceReferences
        {
            get
            {
                if (m_ResourceReferences == null)
                {
                    return new ScriptResourceReference[0];
                }

                // AsReadOnly wraps the live list, so callers cannot add to it but will see later
                // additions.
                return m_ResourceReferences.AsReadOnly();
            }
        }

        public IEnumerable<ScriptStateToStateMapping> StateMappings
        {
            get
            {
                if (m_StateMappings == null)
                {
                    return new ScriptStateToStateMapping[0];
                }

                return m_StateMappings.AsReadOnly();
            }
        }

		/// <summary>
		/// The parameterless form gives an empty script with popups not disabled, the same values
		/// ReadFrom falls back to for missing elements.
		/// </summary>
		public ScriptEvaluator()
			: this("", false)
		{
		}

        public ScriptEvaluator(string script, bool disablePopupWithReferences)
        {
            m_Script = script;
            m_DisablePopupWithReferences = disablePopupWithReferences;
        }

        public void AddMapping(ScriptStateToStateMapping mapping)
        {
            if (m_StateMappings == null)
            {
                // Created lazily with room for one entry; no check is made for duplicate mappings.
                m_StateMappings = new List<ScriptStateToStateMapping>(1);
            }

            m_StateMappings.Add(mapping);
        }

		public void AddResourceReference(ResourceReference reference, string id, List<ScriptResourceReferenceState> states, string splitter)
		{
			if (m_ResourceReferences == null)
			{
				m_ResourceReferences = new List<ScriptResourceReference>(1);
			}

			// The four arguments are wrapped into one ScriptResourceReference and appended in call
			// order.
			m_ResourceReferences.Add(new ScriptResourceReference(reference, id, states, splitter));
		}

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);

            if (m_ResourceReferences != null)
            {
                // There is one AddUsedDp call per reference, so two references to the same data
                // point produce two calls.
                foreach (ScriptResourceReference s in m_ResourceReferences)
                {
                    result.AddUsedDp(s.Reference.GetReferencedProjectId(), s.Reference.GetReferencedDpId());
                }
            }
        }

		internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);

			if (m_ResourceReferences != null)
			{
				foreach (ScriptResourceReference s in m_ResourceReferences)
				{
					// A reference with an empty property name is recorded against the property
					// "Output"; only an exact empty string is swapped, and a null name goes to the
					// else branch as it is.
					if (s.Reference.GetReferencedPropertyName() == string.Empty)
					{
						result.AddUsedDpProperty(s.Reference.GetReferencedProjectId(), s.Reference.GetReferencedDpId(), "Output");
					}
					else
					{
						result.AddUsedDpProperty(s.Reference.GetReferencedProjectId(), s.Reference.GetReferencedDpId(), s.Reference.GetReferencedPropertyName());
					}
				}
			}
		}

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            if (m_ResourceReferences != null)
            {
                foreach (ScriptResourceReference reference in m_ResourceReferences)
                {
                    // Without parent context each reference is filed under the fixed name
                    // "scriptEvaluator" and id "-1".
                    dor.AddDataOccurrence(reference.Reference.GetReferencedDpId(), SCADA.Modules.Schemas.Occurrences.OccurrenceDataType.DataPoint, "scriptEvaluator", "-1");
                }
            }
        }

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_ResourceReferences != null)
            {
                foreach (ScriptResourceReference reference in m_ResourceReferences)
                {
                    dor.AddDataOccurrence(reference.Reference.GetReferencedDpId(), SCADA.Modules.Schemas.Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
                }
            }
        }

		public override string DefaultName
		{
			get
			{
				return "scriptEval";
			}
		}

		public override void ReadFrom(IReader reader)
		{
            base.ReadFrom(reader);

            // A missing script element reads as string.Empty before it is passed to InternSafe.
            m_Script = StringHelper.InternSafe(reader.ReadValueAsElement(SchemaNs, "script", string.Empty));
			m_DisablePopupWithReferences = reader.ReadValueAsElement(SchemaNs, "disPop", false);
			// Both lists are replaced wholesale here, discarding anything added earlier through
			// AddResourceReference or AddMapping.
			m_ResourceReferences = (List<ScriptResourceReference>)reader.ReadListOfObjects<ScriptResourceReference>(SchemaNs, "resRefs");
			m_StateMappings = (List<ScriptStateToStateMapping>)reader.ReadListOfObjects<ScriptStateToStateMapping>(SchemaNs, "map");
		}

		public override void WriteTo(IWriter writer)
		{
            base.WriteTo(writer);

            writer.WriteValueAsElement(SchemaNs, "script", m_Script);
			// False is passed as the default, the same value ReadFrom uses when disPop is absent.
			writer.WriteValueAsElement(SchemaNs, "disPop", m_DisablePopupWithReferences, false);

			// A null list and an empty list are treated alike: no resRefs element is written.
			if ((m_ResourceReferences != null) && (m_ResourceReferences.Count > 0))
			{
				writer.WriteListOfObjects(SchemaNs, "resRefs", m_ResourceReferences);
			}

			if ((m_StateMappings != null) && (m_StateMappings.Count > 0))
			{
				writer.WriteListOfObjects(SchemaNs, "map", m_StateMappings);
			}
		}
    }
}
