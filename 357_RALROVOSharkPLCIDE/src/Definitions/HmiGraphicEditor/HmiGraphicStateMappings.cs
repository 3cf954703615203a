/*
 * Holds an ordered set of graphic state mappings. It can convert a generic mapping collection,
 * deep-clone itself, push a gadget's text formatting into every mapping, and check which values
 * are covered. Default supplies a shared two-state OFF/ON set. ToString summarizes at most the
 * first three entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Gettext;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    [SerializationGuid("1F1F2080-6B60-4DB5-9243-50D1FCCD0DD1")]
    public class HmiGraphicStateMappings : StateMappings<HmiGraphicStateMapping>
    {
        public HmiGraphicStateMappings()
            : base(StateMappingType.Value, Enumerable.Empty<HmiGraphicStateMapping>())
        {
        }

        public HmiGraphicStateMappings(StateMappingType mappingType, IEnumerable<HmiGraphicStateMapping> mappings)
          : base(mappingType, mappings)
        {
        }

        /// <summary>Value mappings (the kind the parameterless form gives), as the alarm and default-state callers build them.</summary>
        public HmiGraphicStateMappings(IEnumerable<HmiGraphicStateMapping> mappings)
          : this(StateMappingType.Value, mappings)
        {
        }

        /// <summary>
        /// Each generic mapping goes through the copying constructor, so only the base fields carry
        /// over and formatting starts at the defaults. ToArray builds the copies at once.
        /// </summary>
        public HmiGraphicStateMappings(StateMappings stateMappings)
          : base(stateMappings.MappingType, stateMappings.Select(mapping => new HmiGraphicStateMapping(mapping)).ToArray())
        {
        }

        /// <summary>
        /// A lazy iterator. A null source yields nothing, and any clone that is not an
        /// HmiGraphicStateMapping is skipped.
        /// </summary>
        public static IEnumerable<HmiGraphicStateMapping> CloneContent(HmiGraphicStateMappings source)
        {
            if (source == null)
                yield break;

            foreach (var sourceMapping in source)
            {
                var clone = sourceMapping.Clone() as HmiGraphicStateMapping;
                if (clone != null)
                    yield return clone;
            }
        }

        /// <summary>
        /// Deep copy: every mapping is cloned, so formatting changes on the copy do not reach this
        /// collection.
        /// </summary>
        public override object Clone()
        {
            return new HmiGraphicStateMappings(MappingType, CloneContent(this));
        }
       
        /// <summary>
        /// The gadget is read once. The foreground colour is only filled into mappings that have
        /// none, which keeps per-state colours. Font family, size, bold and italic are overwritten
        /// on all mappings, and the background colour is never touched.
        /// </summary>
        public static void CopyTextFormatting(GadgetBase gadget, HmiGraphicStateMappings mappings)
        {
            if (gadget == null || mappings == null) { return; }

            Color foreground = GadgetProperties.ForegroundProperty.Get(gadget);
            int fontsize = GadgetProperties.FontSizeProperty.Get(gadget);
            string fontFamily = GadgetProperties.FontFamilyProperty.Get(gadget);
            bool bold = GadgetProperties.BoldTextProperty.Get(gadget);
            bool italic = GadgetProperties.ItalicTextProperty.Get(gadget);

            foreach (HmiGraphicStateMapping m in mappings)
            {
                if (m.ForegroundColor == null)
                    m.ForegroundColor = foreground.ToString();
                m.FontSize = fontsize;
                m.FontFamily = fontFamily;
                m.Bold = bold;
                m.Italic = italic;
            }
        }

        /// <summary>
        /// A single static instance that every reader shares: value 0 with mask 0 shows OFF, and
        /// value 1 with mask 1 shows ON. Clone gives an independent copy.
        /// </summary>
        public static readonly HmiGraphicStateMappings Default = new HmiGraphicStateMappings(StateMappingType.Value,
            new HmiGraphicStateMapping[] {
                new HmiGraphicStateMapping() { MappingType = StateMappingType.Value, Value = 0, AndMask = 0, Text = "OFF" },
                new HmiGraphicStateMapping() { MappingType = StateMappingType.Value, Value = 1, AndMask = 1, Text = "ON" },
            });

        /// <summary>
        /// Duplicates in the input are dropped first. Example: values {1, 1, 2} with mapped values
        /// {0, 1} leave {2} missing, so the result is false. Null or empty input is true only when
        /// there are no mappings.
        /// </summary>
        public bool HasValuesMapped(IEnumerable<decimal> values)
        {
            values = values?.Distinct() ?? Enumerable.Empty<decimal>();
            if (!values.Any())
            {
                return m_Mappings == null || m_Mappings.Length == 0;
            }
            if (m_Mappings == null || m_Mappings.Length == 0)
            {
                return false;
            }
            IEnumerable<decimal> missing = values.Except(m_Mappings.Select(map => map.Value));
            return !missing.Any();
        }

        /// <summary>
        /// Example: five mappings give "Collection (5 items, a, b, c, ...)". With exactly three
        /// mappings no "..." is added. The format string passes through gettext translation.
        /// </summary>
        public override string ToString()
        {
            if (m_Mappings == null || m_Mappings.Length == 0)
                return string.Empty;

            const int maxItems = 3;
            var allFirstItems = m_Mappings.Take(maxItems).Select(i => i.ToString());
            if (allFirstItems.Count() < m_Mappings.Length)
                allFirstItems = allFirstItems.Concat(new[] { "..." });
            return SH.Format(GT._("Collection ({0} items, {1})"), m_Mappings.Length, string.Join(", ", allFirstItems));
        }
    }
}
