/*
 * Version 1 event task that fires on one variable. After the common header, Write appends the
 * variable's VM UID from the UidMapper, one trigger-condition byte and three zero bytes, eight
 * bytes in all. ReadDescendatData consumes the same eight bytes but keeps only the trigger
 * condition. The UID is read and dropped, so the variable name stays as Task.ReadFromStream set
 * it.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class EventTask : Task
    {
        private string m_FqVariableName;
        private EventTaskTriggerCondition m_TriggerCondition;

        public EventTask(SharkExecutableImage image, byte id, byte priority, TaskCategory category, string fqVariableName,
            EventTaskTriggerCondition triggerCondition) : base(image, id, priority, category)
        {
            m_FqVariableName = fqVariableName;
            m_TriggerCondition = triggerCondition;
        }

        protected override TaskType GetTaskType()
        {
            return TaskType.Event;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            base.Write(bw, uidMapper);

            // section version 1
            GenericBitConverter.WriteUInt32(Image.Endianness, uidMapper.GetUidByFqName(m_FqVariableName), bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_TriggerCondition, bw);
            // The three zero bytes bring the task data to eight bytes; the reader skips them in
            // the same order.
            GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
        }

        public override void ReadDescendatData(BinaryReader br)
        {
            GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_TriggerCondition = (EventTaskTriggerCondition)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            GenericBitConverter.ReadUInt8(Image.Endianness, br);
            GenericBitConverter.ReadUInt8(Image.Endianness, br);
            GenericBitConverter.ReadUInt8(Image.Endianness, br);
        }
    }
}
