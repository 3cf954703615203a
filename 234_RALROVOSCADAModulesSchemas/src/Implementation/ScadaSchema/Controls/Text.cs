/*
 * Text control: a string value, horizontal and vertical alignment, text and letter rotation in
 * degrees, and an optional ResourceReference to a data point. The Value setter rejects null and
 * every constructor goes through it, so a constructed Text never holds a null value. When the
 * reference is set, it feeds the used data point list, the property list, the per-project property
 * query and the occurrence list; otherwise those contribute nothing beyond the base. Reading and
 * writing handle the elements in the same order, resRef first, with matching defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Occurrences.Implementation.OccurrencesRoot.OccurrenceData;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("DFD1EFB9-4D8F-4A23-A235-F609C44264D4")]
	public class Text : Control
	{
		private const string SchemaNs = "http://dev.vendor.example/scada/schemas";

		/// <summary>
		/// Assigned only through Value, so it is never null once constructed.
		/// </summary>
		private string m_Value;
		/// <summary>
		/// The field default is the first enum member, Left, which is also the read and write
		/// default; Top plays the same part for vertical alignment.
		/// </summary>
		private HorizontalAlignment m_HorizontalAlignment;
		private VerticalAlignment m_VerticalAlignment;
		/// <summary>
		/// Null means no bound data point; each collector and WriteTo check for it.
		/// </summary>
		private ResourceReference m_Reference;
		private int m_TextRotation;
		private int m_LetterRotation;

		public string Value
		{
			get
			{
				return m_Value;
			}

			set
			{
				// Throwing here keeps WriteTo and every reader of Value from meeting a null
				// string.
				if (value == null) throw new ArgumentNullException("value");
				m_Value = value;
			}
		}

		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				return m_HorizontalAlignment;
			}

			set
			{
				m_HorizontalAlignment = value;
			}
		}

		public VerticalAlignment VerticalAlignment
		{
			get
			{
				return m_VerticalAlignment;
			}
			set
			{
				m_VerticalAlignment = value;
			}
		}

		public ResourceReference Reference
		{
			get
			{
				return m_Reference;
			}
			set
			{
				m_Reference = value;
			}
		}

        /// <summary>
        /// Text rotation in deg
        /// </summary>
        public int TextRotation
        {
            get
            {
                return m_TextRotation;
            }
            set
            {
                m_TextRotation = value;
            }
        }

        /// <summary>
        /// Letter rotation in deg
        /// </summary>
        public int LetterRotation
        {
            get
            {
                return m_LetterRotation;
            }
            set
            {
                m_LetterRotation = value;
            }
        }

		/// <summary>
		/// Empty text constructor
		/// </summary>
		public Text()
			: this(string.Empty)
		{
		}

		/// <summary>
		/// Text constructor
		/// </summary>
		/// <param name="text">Text</param>
		public Text(string text)
		{
			// Goes through the setter, so new Text(null) throws ArgumentNullException.
			Value = text;
		}

		/// <summary>
		/// Text constructor
		/// </summary>
		/// <param name="text">Text</param>
		/// <param name="ha">Horizontal alignment</param>
		/// <param name="va">Vertical Alignment</param>
		public Text(string text, HorizontalAlignment ha, VerticalAlignment va)
			: this(text)
		{
			HorizontalAlignment = ha;
			VerticalAlignment = va;
		}

		/// <summary>
		/// Chains through the three-argument and one-argument constructors before setting the
		/// rotations.
		/// </summary>
		public Text(string text, HorizontalAlignment ha, VerticalAlignment va, int textRotation, int letterRotation)
			: this(text, ha, va)
		{
			TextRotation = textRotation;
			LetterRotation = letterRotation;
		}

		/// <summary>
		/// Delegates to the reference; with none it returns null, not an empty list, so callers
		/// must check for null.
		/// </summary>
		public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
		{
			if (m_Reference != null)
			{
				return m_Reference.GetDpPropertyReferencesForProject(projectId);
			}
			return null;
		}

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);

            if (m_Reference != null)
            {
                result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
            }
        }

		internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
		{
			base.GetDpPropertyReferences(result);

			if (m_Reference != null)
			{
				result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), m_Reference.GetReferencedPropertyName());
			}
		}

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // SetControlIds may replace the parent name and id by ref before they reach the base
            // call and the occurrence below.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);

            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);

            if (m_Reference != null)
            {
                dor.AddDataOccurrence(m_Reference.GetReferencedDpId(), SCADA.Modules.Schemas.Occurrences.OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }
        }

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Occurrences.DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            if (m_Reference != null)
            {
                // Without parent context the occurrence carries this control's own Name and Id,
                // unlike the evaluators' fixed label and "-1".
                dor.AddDataOccurrence(m_Reference.GetReferencedDpId(), SCADA.Modules.Schemas.Occurrences.OccurrenceDataType.DataPoint, Name, Id);
            }
        }

		public override string DefaultName
		{
			get
			{
				return TextGadgetId;
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
            
            // Unlike ResourceReferencingEvaluator, no current value is passed here as a third
            // argument.
            this.m_Reference = reader.ReadObject<ResourceReference>(SchemaNs, "resRef");
            // A missing element reads as string.Empty; the result still passes through the null
            // check in the Value setter.
            Value = StringHelper.InternSafe(reader.ReadValueAsElement(SchemaNs, "v", string.Empty));
			HorizontalAlignment = reader.ReadValueAsElement(SchemaNs, "ha", HorizontalAlignment.Left);
			VerticalAlignment = reader.ReadValueAsElement(SchemaNs, "va", VerticalAlignment.Top);
			TextRotation = reader.ReadValueAsElement(SchemaNs, "tr", 0);
			LetterRotation = reader.ReadValueAsElement(SchemaNs, "lr", 0);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

            if (m_Reference != null)
            {
                writer.WriteObject(SchemaNs, "resRef", m_Reference);
            }
			if (m_Value != null) writer.WriteValueAsElement(SchemaNs, "v", m_Value, string.Empty);
			// Each write passes the same default its read uses: Left, Top, 0 and 0.
			writer.WriteValueAsElement(SchemaNs, "ha", HorizontalAlignment, HorizontalAlignment.Left);
			writer.WriteValueAsElement(SchemaNs, "va", VerticalAlignment, VerticalAlignment.Top);
			writer.WriteValueAsElement(SchemaNs, "tr", TextRotation, 0);
			writer.WriteValueAsElement(SchemaNs, "lr", LetterRotation, 0);
		}
	}
}
