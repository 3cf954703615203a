/*
 * Cyclic task whose only extra data is its period. Write appends it after the common task header,
 * and ReadDescendatData replaces the zero period that Task.ReadFromStream passes in.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class CyclicTask : Task
    {
        private TimeSpan m_Period;

        public CyclicTask(SharkExecutableImage image, byte id, byte priority, TaskCategory category, TimeSpan period) :
            base(image, id, priority, category)
        {
            m_Period = period;
        }

        protected override TaskType GetTaskType()
        {
            return TaskType.Cyclic;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            base.Write(bw, uidMapper);
            // Stored as a 64-bit count of 100 ns TimeSpan ticks, so a 10 ms period is written as
            // 100000.
            GenericBitConverter.WriteUInt64(Image.Endianness, (ulong)m_Period.Ticks, bw);
        }

        public override void ReadDescendatData(BinaryReader br)
        {
            m_Period = TimeSpan.FromTicks((long) GenericBitConverter.ReadUInt64(Image.Endianness, br));
        }
    }
}
