/*
 * Models one element inside a polled data block. Each section works out its absolute element
 * number from its parent's start and its own offset, and reads its current value from the parent's
 * shared byte buffer. It also holds a value waiting to be written. The parent pushes status and
 * timestamps into it. It calls OnDataChanged when the section's bytes differ and OnWriteProcessed
 * to clear a finished write. CoilSection maps to one bit of that buffer, and ByteArraySection maps
 * to a run of 16-bit registers.
 */
using System;
using System.Reflection.Emit;

using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView
{
    public abstract class BlockSection : PropertyChangedNotifierBase
    {
        protected bool m_IsWriteProcessed;
        protected ValueStatus m_Status;

        public BlockSection(DataBlock parent, ushort offset)
        {
            Parent = parent;
            ElementOffset = offset;
        }

        public abstract bool IsWritePending { get; }
        public DataBlock Parent { get; }
        public ElementaryType Type => Parent.Type;
        public bool IsWriteProcessed
        {
            get => m_IsWriteProcessed;
            set => ChangeProperty(ref m_IsWriteProcessed, value);
        }

        /// <summary>
        /// Relative to Parent.StartingElement
        /// </summary>
        public ushort ElementOffset { get; }
        /// <summary>
        /// Absolute element number: parent start 100 and offset 3 give 103. The ushort cast wraps
        /// sums above 65535.
        /// </summary>
        public ushort StartingElement => (ushort) (Parent.StartingElement + ElementOffset);
        public ValueStatus ValueStatus
        {
            get => m_Status;
            set => ChangeProperty(ref m_Status, value);
        }
        public DateTime LastCommunicated
        {
            get => m_LastCommunicated;
            set => ChangeProperty(ref m_LastCommunicated, value);
        }
        protected DateTime m_LastCommunicated = DateTime.MinValue;
        
        public abstract void OnDataChanged();
        public abstract void OnWriteProcessed();

        public virtual void ProcessUpdate(SectionUpdate update)
        {
            // Only an update built for this exact instance is accepted, so an update can't be
            // applied to the wrong section.
            if (update.Target != this) throw new InvalidOperationException();
            IsWriteProcessed = update.IsWriteProcessed;
            ValueStatus = update.Status;
            LastCommunicated = update.TimeStamp;
        }

        public struct SectionUpdate
        {
            public BlockSection Target { get; set; }
            public bool IsWriteProcessed { get; set; }
            public ValueStatus Status { get; set; }
            public DateTime TimeStamp { get; set; }
        }
    }

    class CoilSection : BlockSection
    {
        private bool? m_ValueToWrite;
        public bool? Value
        {
            get
            {
                // Here ElementOffset counts bits, one per coil. Offset 13 reads byte 1, because 13
                // / 8.0 = 1.625 is truncated by the cast. An empty slice means the parent has no
                // data yet, so the value is null.
                var byteValue = Parent.GetSlice((ushort)(ElementOffset / 8.0), 1);
                if (byteValue.IsEmpty) return null;

                // Bits are read most significant first. Offset 13 gives 13 % 8 = 5 and a mask of 1
                // << 2, which matches how DataBlock.FillNotifyQueue numbers changed bits.
                return (byteValue.Span[0] & (1 << 7 - ElementOffset % 8)) > 0;
            }
        }

        public bool? ValueToWrite
        {
            get => m_ValueToWrite;
            set => ChangeProperty(ref m_ValueToWrite, value);
        }

        /// <summary>
        /// A null ValueToWrite means nothing is queued. Any true/false value counts as pending.
        /// </summary>
        public override bool IsWritePending => ValueToWrite != null;

        public CoilSection(DataBlock parent, ushort offset) : base(parent, offset)
        {
        }

        public override void OnDataChanged()
        {
            RaisePropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Clears the queued value and the processed flag together, so IsWritePending turns false
        /// once the parent confirms the write.
        /// </summary>
        public override void OnWriteProcessed()
        {
            IsWriteProcessed = false;
            ValueToWrite = null;
        }
    }

    class ByteArraySection : BlockSection
    {
        private Memory<byte> m_ValueToWrite = Memory<byte>.Empty;
        /// <summary>
        /// ElementOffset counts 16-bit registers of two bytes each. A Dint section at register
        /// offset 2 starts at byte 4 of the parent buffer.
        /// </summary>
        private ushort BufferOffset => (ushort) (2 * ElementOffset);

        /// <summary>
        /// Returns an empty value while the parent has no data. Otherwise it returns exactly
        /// TypeByteSize bytes, e.g. 4 for a Dint.
        /// </summary>
        public ReadOnlyMemory<byte> Value => Parent.GetSlice(BufferOffset, Parent.TypeByteSize);
        public Memory<byte> ValueToWrite 
        { 
            get => m_ValueToWrite;  
            set => ChangeProperty(ref m_ValueToWrite, value); 
        }
        /// <summary>
        /// An empty buffer means no write is queued.
        /// </summary>
        public override bool IsWritePending { get => !m_ValueToWrite.IsEmpty; }
       
        public ByteArraySection(DataBlock parent, ushort offset) : base(parent, offset)
        {
        }

        public override void OnDataChanged()
        {
            RaisePropertyChanged(nameof(Value));
        }

        public override void OnWriteProcessed()
        {
            this.ValueToWrite = Memory<byte>.Empty;
            this.IsWriteProcessed = false;
        }
    }
}
