/*
 * Keeps a list of mask-to-state mappings for a resource-referencing evaluator and saves it. Each
 * MaskToStateMapping holds a 64-bit mask, an optional second 64-bit value named Nop and an int
 * state, all stored as attributes. MaskEvaluator creates its list on the first AddMapping and
 * writes it under map only when it has at least one entry. ReadFrom replaces the list with
 * whatever the reader returns.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using System.Linq;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("A32DE429-3324-4315-A9A4-1D053488F3B6")]
    public struct MaskToStateMapping : IRalrovoSerializable
    {
        /// <summary>
        /// Always written; reads back as 0 when the mask attribute is absent.
        /// </summary>
        public UInt64 Mask;
        /// <summary>
        /// Null means there is no nop attribute: WriteTo omits it, and ReadFrom's null fallback
        /// restores null.
        /// </summary>
        public UInt64? Nop;
        public int State;

        public MaskToStateMapping(UInt64 mask, UInt64? nop, int state)
        {
            Mask = mask;
            State = state;
            Nop = nop;
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get
            {
                // The same name MaskEvaluator passes as the item element name when reading and
                // writing its list.
                return "m";
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            Mask = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "mask", (ulong)0);
            Nop = reader.ReadValueAsAttribute<ulong>("http://schemas.example/scada/schemas", "nop", (ulong?)null);
            State = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "s", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "mask", Mask);

            if (Nop.HasValue)
            {
                writer.WriteValueAsAttribute<ulong>("http://schemas.example/scada/schemas", "nop", Nop);
            }

            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "s", State);
        }

        #endregion
    }

    [SerializationGuid("7F9341EA-618F-4DA3-80BD-CDF8F81CA252")]
    public class MaskEvaluator : ResourceReferencingEvaluator
    {
        /// <summary>
        /// Null until AddMapping or ReadFrom assigns it.
        /// </summary>
        private List<MaskToStateMapping> m_StateMappings;

        public IEnumerable<MaskToStateMapping> StateMappings
        {
            get { return m_StateMappings.AsEnumerable(); }
        }

        public MaskEvaluator()
        {
        }

        public void AddMapping(MaskToStateMapping mapping)
        {
            if (m_StateMappings == null)
            {
                // Starts with capacity 1; List grows as more mappings are added.
                m_StateMappings = new List<MaskToStateMapping>(1);
            }

            m_StateMappings.Add(mapping);
        }

        public override string DefaultName
        {
            get { return "maskEval"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Replaces any mappings added before reading.
            m_StateMappings = (List<MaskToStateMapping>)reader.ReadListOfObjects<MaskToStateMapping>("http://schemas.example/scada/schemas", "map", "m");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // A null or empty list writes nothing, so no map element appears.
            if (m_StateMappings != null && m_StateMappings.Count > 0)
            {
                writer.WriteListOfObjects("http://schemas.example/scada/schemas", "map", "m", m_StateMappings);
            }
        }
    }
}
