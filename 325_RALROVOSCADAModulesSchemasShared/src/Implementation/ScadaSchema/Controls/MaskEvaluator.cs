/*
 * Stores mask-to-state mappings: each MaskToStateMapping pairs a mask, an optional second value
 * named Nop and an integer state, and MaskEvaluator keeps a list of such mappings on top of
 * ResourceReferencingEvaluator. Mappings arrive either through AddMapping or through ReadFrom,
 * which replaces the whole list with what the reader returns. Each mapping persists as attributes
 * of an item element named m inside a map element, and WriteTo leaves the map out when there are
 * no mappings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using System.Linq;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("A32DE429-3324-4315-A9A4-1D053488F3B6")]
    public struct MaskToStateMapping : IRalrovoSerializable
    {
        public UInt64 Mask;
        public UInt64? Nop;
        public Int32 State;

        public MaskToStateMapping(UInt64 mask, UInt64? nop, Int32 state)
        {
            Mask = mask;
            State = state;
            Nop = nop;
        }


        #region IRalrovoSerializable Members

        /// <summary>
        /// Matches the item name m that MaskEvaluator passes when it reads and writes its list.
        /// </summary>
        public string DefaultName
        {
            get { return "m"; }
        }

        /// <summary>
        /// Taken from the SerializationGuid attribute on the runtime type, so it yields the GUID
        /// declared above the struct.
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        #endregion

        #region IRalrovoSerializable Members

        public void ReadFrom(IReader reader)
        {
            Mask = reader.ReadValueAsAttribute<UInt64>("http://dev.scada.example/scada/schemas", "mask", 0);
            // Nop has a null fallback, which matches WriteTo writing the nop attribute only when
            // Nop holds a value.
            Nop = reader.ReadValueAsAttribute<UInt64>("http://dev.scada.example/scada/schemas", "nop", default(UInt64?));
            State = reader.ReadValueAsAttribute<Int32>("http://dev.scada.example/scada/schemas", "s", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<UInt64>("http://dev.scada.example/scada/schemas", "mask", Mask);
            if (Nop != null && Nop.HasValue)
            {
                writer.WriteValueAsAttribute<UInt64>("http://dev.scada.example/scada/schemas", "nop", Nop);
            }
            writer.WriteValueAsAttribute<Int32>("http://dev.scada.example/scada/schemas", "s", State);
        }

        #endregion
    }

    [SerializationGuid("7F9341EA-618F-4DA3-80BD-CDF8F81CA252")]
    public class MaskEvaluator : ResourceReferencingEvaluator
    {
        #region fields

        /// <summary>
        /// Stays null until AddMapping or ReadFrom assigns it; StateMappings and WriteTo both
        /// handle the null case.
        /// </summary>
        private List<MaskToStateMapping> m_StateMappings;

        #endregion

        #region Properties

        /// <summary>
        /// Empty if no mapping has been added or read yet, because the list is only created
        /// lazily.
        /// </summary>
        public IEnumerable<MaskToStateMapping> StateMappings
        {
            get { return m_StateMappings != null ? m_StateMappings.AsEnumerable() : Enumerable.Empty<MaskToStateMapping>(); }
        }

        #endregion

        #region Constructors

        public MaskEvaluator()
        {

        }

        #endregion

        #region member methods

        public void AddMapping(MaskToStateMapping mapping)
        {
            if (m_StateMappings == null)
            {
                // Created on the first call, with room for that single mapping.
                m_StateMappings = new List<MaskToStateMapping>(1);
            }
            m_StateMappings.Add(mapping);
        }
        #endregion

        #region Implementation of IRalrovoSerializable

        public override String DefaultName
        {
            get { return "maskEval"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Overwrites any mappings added earlier rather than appending to them.
            m_StateMappings = (List<MaskToStateMapping>) reader.ReadListOfObjects<MaskToStateMapping>("http://dev.scada.example/scada/schemas", "map", "m");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (m_StateMappings != null && m_StateMappings.Count > 0)
            {
                writer.WriteListOfObjects<MaskToStateMapping>("http://dev.scada.example/scada/schemas", "map", "m", m_StateMappings);
            }
        }

        #endregion
    }
}
