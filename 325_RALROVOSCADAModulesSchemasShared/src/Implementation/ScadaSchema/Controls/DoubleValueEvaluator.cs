/*
 * Extends ResourceReferencingEvaluator with an ordered list of double-to-state mappings that
 * persists under map elements after the base fields. AddMapping appends to the list, but ReadFrom
 * replaces the whole list with what the reader returns. WriteTo skips the list when it is null or
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("9F4B4EF7-E841-4082-AF8F-9C828E4C4BCD")]
    public class DoubleValueEvaluator : ResourceReferencingEvaluator
    {
        /// <summary>
        /// Null until a mapping is added or read; StateMappings is empty while it is null.
        /// </summary>
        private List<DoubleToStateMapping> m_StateMappings;

        public IEnumerable<DoubleToStateMapping> StateMappings
        {
            get { return m_StateMappings != null ? m_StateMappings.AsEnumerable() : Enumerable.Empty<DoubleToStateMapping>(); }
        }

        public DoubleValueEvaluator() { }

        /// <summary>
        /// The list starts with a capacity of one and grows on demand. Mappings keep insertion
        /// order, and duplicates are kept.
        /// </summary>
        public void AddMapping(DoubleToStateMapping mapping)
        {
            if (m_StateMappings == null)
                m_StateMappings = new List<DoubleToStateMapping>(1);
            m_StateMappings.Add(mapping);
        }

        public override string DefaultName
        {
            get { return "doubleEval"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The cast requires the reader to return a List<DoubleToStateMapping>. If it returns
            // null, the field becomes null and StateMappings reads as empty again.
            m_StateMappings = (List<DoubleToStateMapping>)reader.ReadListOfObjects<DoubleToStateMapping>("http://schemas.example/scada/schemas", "map");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if ((m_StateMappings != null) && (m_StateMappings.Count > 0))
                writer.WriteListOfObjects("http://schemas.example/scada/schemas", "map", m_StateMappings);
        }
    }
}
