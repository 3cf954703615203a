using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// A text label that shows either a fixed value or a referenced data point property; the
    /// reference is what counts for data point usage.
    /// </summary>
    [SerializationGuid("DFD1EFB9-4D8F-4A23-A235-F609C44264D4")]
    public class Text : Control
    {
        #region fields

        string m_Value;
        HorizontalAlignment m_HorizontalAlignment;
        VerticalAlignment m_VerticalAlignment;
        ResourceReference m_Reference;
        int m_TextRotation;
        int m_LetterRotation;
        #endregion

        #region properties

        /// <summary> Gets or sets the value. </summary>
        /// <value> The value. </value>
        /// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are
        ///                                                null.</exception>
        public string Value
        {
            get { return m_Value; }
            set
            {
                // Value is never null: the constructors and ReadFrom all go through this setter,
                // and an empty string is the default in their place.
                if (value == null)
                    throw new ArgumentNullException("value");
                m_Value = value;
            }
        }

        /// <summary> Gets or sets the horizontal alignment. </summary>
        /// <value> The horizontal alignment. </value>
        public HorizontalAlignment HorizontalAlignment
        {
            get { return m_HorizontalAlignment; }
            set { m_HorizontalAlignment = value; }
        }
        /// <summary> Gets or sets the vertical alignment. </summary>
        /// <value> The vertical alignment. </value>
        public VerticalAlignment VerticalAlignment
        {
            get { return m_VerticalAlignment; }
            set { m_VerticalAlignment = value; }
        }

        /// <summary> Gets or sets the reference. </summary>
        /// <value> The reference. </value>
        public ResourceReference Reference
        {
            get { return m_Reference; }
            set { m_Reference = value; }
        }
        /// <summary> Gets or sets the text rotation. </summary>
        /// <value> The text rotation. </value>
        public int TextRotation
        {
            get { return m_TextRotation; }
            set { m_TextRotation = value; }
        }

        /// <summary> Gets or sets the letter rotation. </summary>
        /// <value> The letter rotation. </value>
        public int LetterRotation
        {
            get { return m_LetterRotation; }
            set { m_LetterRotation = value; }
        }
        #endregion

        #region ctor
        /// <summary> 
        ///     Initializes a new instance of the <see cref="Text"/> class.</summary>
        public Text()
            : this(string.Empty)
        {
        }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="Text"/> class.</summary>
        /// <param name="text">The text.</param>
        public Text(string text)
        {
            Value = text;
        }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="Text"/> class.</summary>
        /// <param name="text">The text.</param>
        /// <param name="ha">The horizontal alignment</param>
        /// <param name="va">The vertical alignment</param>
        public Text(string text, HorizontalAlignment ha, VerticalAlignment va)
            : this(text)
        {
            HorizontalAlignment = ha;
            VerticalAlignment = va;
        }

        /// <summary> 
        ///     Initializes a new instance of the <see cref="Text"/> class.</summary>
        /// <param name="text">The text.</param>
        /// <param name="ha">The horizontal alignment</param>
        /// <param name="va">The vertical alignment</param>
        /// <param name="textRotation">Rotation of text.</param>
        /// <param name="letterRotation">Rotation of letter.</param>
        public Text(string text, HorizontalAlignment ha, VerticalAlignment va, int textRotation, int letterRotation)
            : this(text, ha, va)
        {
            TextRotation = textRotation;
            LetterRotation = letterRotation;
        }
        #endregion

        #region Overrides of Control
        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            // Without a reference this returns null, not an empty list, so callers must check for
            // null.
            return m_Reference?.GetDpPropertyReferencesForProject(projectId);
        }

        /// <summary> Gets the used data points. </summary>
        /// <param name="result">result</param>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);
            if (m_Reference != null)
                result.AddUsedDp(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId());
        }

        /// <summary>
        /// return referenced property of datapoint to identify
        /// </summary>
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);
            if (m_Reference != null)
                result.AddUsedDpProperty(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(),
                    m_Reference.GetReferencedPropertyName());
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            SetControlIds(ref lastParentControlName, ref lastParentControlId);
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            if (m_Reference != null)
            {
                // The walk with a parent context records the occurrence under the inherited parent
                // name and id, after SetControlIds has been applied.
                dor.AddDataOccurrence(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), OccurrenceDataType.DataPoint, lastParentControlName, lastParentControlId);
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            if (m_Reference != null)
            {
                // The walk without a parent context records the occurrence under this control's
                // own Name and Id.
                dor.AddDataOccurrence(m_Reference.GetReferencedProjectId(), m_Reference.GetReferencedDpId(), OccurrenceDataType.DataPoint, Name, Id);
            }
        }

        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return TextGadgetId; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            m_Reference = reader.ReadObject<ResourceReference>("http://dev.jalmedor.eu/scada/schemas", "resRef");
            // An absent "v" element reads as an empty string, which the Value setter accepts; the
            // string is interned because labels often repeat.
            Value = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/schemas", "v", string.Empty).InternSafe();
            HorizontalAlignment = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/schemas", "ha", HorizontalAlignment.Left);
            VerticalAlignment = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/schemas", "va", VerticalAlignment.Top);
            TextRotation = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/schemas", "tr", 0);
            LetterRotation = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/schemas", "lr", 0);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (m_Reference != null)
                writer.WriteObject("http://dev.jalmedor.eu/scada/schemas", "resRef", m_Reference);
            // Each element is written only when it differs from the default given in ReadFrom, so
            // the read and write defaults must stay the same.
            if (Value != null)
                writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "v", Value, string.Empty);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "ha", HorizontalAlignment, HorizontalAlignment.Left);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "va", VerticalAlignment, VerticalAlignment.Top);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "tr", TextRotation, 0);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/schemas", "lr", LetterRotation, 0);
        }

        #endregion
    }
}
