/*
 * A state evaluator that holds a list of time-span-to-state mappings and stores them as a list of
 * "map" objects after the base evaluator data.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("7CDE01E4-8E04-48AC-B332-A51436922BFB")]
    public class TimerEvaluator : StateEvaluator
    {
        #region Fields
        /// <summary>
        /// Stays null until AddMapping or ReadFrom runs.
        /// </summary>
        List<TimeSpanToStateMapping> m_StateMappings;
        #endregion

        #region Constructor(s)
        public TimerEvaluator()
        {
            this.m_StateMappings = null;
        }
        #endregion

        #region Properties
        public IEnumerable<TimeSpanToStateMapping> StateMappings
        {
            // Wraps the live list rather than copying it, so later AddMapping calls show up in an
            // enumeration that has already been obtained.
            get { return this.m_StateMappings != null ? this.m_StateMappings.AsEnumerable() : Enumerable.Empty<TimeSpanToStateMapping>(); }
        }
        #endregion

        #region Methods
        public void AddMapping(TimeSpanToStateMapping mapping)
        {
            // The list is created on demand with capacity 1, so evaluators without mappings
            // allocate no list.
            if (this.m_StateMappings == null) this.m_StateMappings = new List<TimeSpanToStateMapping>(1);
            this.m_StateMappings.Add(mapping);
        }
        #endregion

        #region IRalrovoSerializable Members
        public override string DefaultName
        {
            get { return "timerEval"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The cast requires ReadListOfObjects to return a List; any other IList implementation
            // would throw InvalidCastException.
            this.m_StateMappings = (List<TimeSpanToStateMapping>)reader.ReadListOfObjects<TimeSpanToStateMapping>("http://dev.vendor.example/scada/schemas", "map");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // A null or empty list writes nothing, so reading the evaluator back yields whatever
            // ReadListOfObjects returns for an absent list.
            if (this.m_StateMappings != null && this.m_StateMappings.Count > 0)
                writer.WriteListOfObjects("http://dev.vendor.example/scada/schemas", "map", this.m_StateMappings);
        }
        #endregion
    }
}
