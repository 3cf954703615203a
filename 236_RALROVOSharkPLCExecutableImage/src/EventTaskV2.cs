/*
 * Event task for tasks-section version 2 and above, triggered by a list of variables that each
 * have their own condition. Write appends a one-byte count and then, for each variable, its VM UID
 * and a trigger byte. ReadDescendatData reads the same layout, keeping the conditions but
 * discarding each UID.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class EventTaskV2 : Task
    {
        /// <summary>
        /// Equals the largest count the one-byte field written by Write can hold.
        /// </summary>
        public const int MaxVariablesAccepted = 255;
        private EventTaskVariableDefinition[] m_Variables;

        public EventTaskV2(SharkExecutableImage image, byte id, byte priority, TaskCategory category,
                           EventTaskVariableDefinition[] variables) : base(image, id, priority, category)
        {
            m_Variables = variables;
        }

        protected override TaskType GetTaskType()
        {
            return TaskType.Event;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            base.Write(bw, uidMapper);

            // Each entry takes five bytes, so three variables add 1 + 3 × 5 = 16 bytes after the
            // header.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Variables.Length, bw);
            for (int i = 0; i < m_Variables.Length; i++)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, uidMapper.GetUidByFqName(m_Variables[i].FqName), bw);
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Variables[i].TriggerCondition, bw);
            }
        }

        public override void ReadDescendatData(BinaryReader br)
        {
            byte cnt = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // The array is created here because Task.ReadFromStream builds the task with a null
            // array.
            m_Variables = new EventTaskVariableDefinition[cnt];
            for (int i = 0; i < cnt; i++)
            {
                GenericBitConverter.ReadUInt32(Image.Endianness, br);
                m_Variables[i].FqName = "nevim jak ???";
                m_Variables[i].TriggerCondition = (EventTaskTriggerCondition)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            }
        }
    }
}
