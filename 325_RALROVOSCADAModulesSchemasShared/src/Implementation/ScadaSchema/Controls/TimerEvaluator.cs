using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Chooses a state by time span; unlike TextEvaluator it is a plain StateEvaluator with no
    /// resource reference.
    /// </summary>
    [SerializationGuid("7CDE01E4-8E04-48AC-B332-A51436922BFB")]
    public class TimerEvaluator : StateEvaluator
    {
        List<TimeSpanToStateMapping> m_StateMappings;

        #region ctor
        /// <summary> 
        ///     Initializes a new instance of the <see cref="TimerEvaluator"/> class.</summary>
        public TimerEvaluator()
        {
        }
        #endregion

        #region fields
        /// <summary> Gets the state mappings.</summary>
        /// <value> The state mappings.</value>
        public IEnumerable<TimeSpanToStateMapping> StateMappings
        {
            // An empty sequence while no mapping has been added or read, because the list is still null.
            get { return m_StateMappings != null ? m_StateMappings.AsEnumerable() : Enumerable.Empty<TimeSpanToStateMapping>(); }
        }
        #endregion

        #region Methods

        /// <summary> 
        ///     Adds the mapping.</summary>
        /// <param name="mapping">The mapping.</param>
        public void AddMapping(TimeSpanToStateMapping mapping)
        {
            if (m_StateMappings == null)
                m_StateMappings = new List<TimeSpanToStateMapping>(1);

            m_StateMappings.Add(mapping);
        } 
        #endregion

        #region Serialization

        public override string DefaultName
        {
            get { return "timerEval"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Unlike TextEvaluator, no item name is passed here, so items use the default name of
            // the mapping.
            m_StateMappings = (List<TimeSpanToStateMapping>)reader.ReadListOfObjects<TimeSpanToStateMapping>("http://dev.jalmedor.eu/scada/schemas", "map");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            if (m_StateMappings != null && m_StateMappings.Count > 0)
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/schemas", "map", m_StateMappings);
        }

        #endregion
    }
}
