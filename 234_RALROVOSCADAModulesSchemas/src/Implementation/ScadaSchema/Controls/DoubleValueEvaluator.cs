/*
 * Extends a resource-referencing evaluator with an ordered list of DoubleToStateMapping entries.
 * Entries are added one at a time or loaded as a "map" list after the base fields.
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.Core.Persistence.Serialization;

    [SerializationGuidAttribute("9F4B4EF7-E841-4082-AF8F-9C828E4C4BCD")]
    public class DoubleValueEvaluator : ResourceReferencingEvaluator
    {
        #region properties
        public IEnumerable<DoubleToStateMapping> StateMappings
        {
            get
            {
                return m_StateMappings.AsEnumerable();
            }
        }

        #endregion

        #region members

        List<DoubleToStateMapping> m_StateMappings;

        #endregion

        #region constructors

        public DoubleValueEvaluator()
            : base()
        {
        }

        /// <summary>
        /// The first call creates the list with capacity one, so the list stays null until a
        /// mapping is added or ReadFrom runs.
        /// </summary>
        public void AddMapping(DoubleToStateMapping mapping)
        {
            if (null == m_StateMappings)
            {
                m_StateMappings = new List<DoubleToStateMapping>(1);
            }

            m_StateMappings.Add(mapping);
        }

        #endregion

        #region overrides IRalrovoSerializable
        public override string DefaultName
        {
            get
            {
                return "doubleEval";
            }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Replaces the whole list with the one read, so mappings added before reading are
            // discarded; Control, by contrast, appends the actions it reads.
            m_StateMappings = (List<DoubleToStateMapping>)reader.ReadListOfObjects<DoubleToStateMapping>("http://dev.scada.example/scada/schemas", "map");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // A null or empty list produces no map element.
            if ((null != m_StateMappings) && (m_StateMappings.Count > 0))
            {
                writer.WriteListOfObjects<DoubleToStateMapping>("http://dev.scada.example/scada/schemas", "map", m_StateMappings);
            }
        }
        #endregion
    }
}
