/*
 * Free-running task whose extra data is a single byte, its sleep percentage. Write appends it
 * after the common task header, and ReadDescendatData replaces the zero that Task.ReadFromStream
 * passes in.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class FreewheelingTask : Task
    {
        private byte m_SleepPercentage;

        public FreewheelingTask(SharkExecutableImage image, byte id, byte priority, TaskCategory category, byte sleepPercentage) :
            base(image, id, priority, category)
        {
            m_SleepPercentage = sleepPercentage;
        }

        protected override TaskType GetTaskType()
        {
            return TaskType.Freewheeling;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            base.Write(bw, uidMapper);
            // The byte goes out unchanged, so any value from 0 to 255 round-trips.
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SleepPercentage, bw);
        }

        public override void ReadDescendatData(BinaryReader br)
        {
            m_SleepPercentage = GenericBitConverter.ReadUInt8(Image.Endianness, br);
        }
    }
}
