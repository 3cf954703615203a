/*
 * Models notification classes for the BACnet server driver and writes them into the image in a
 * fixed binary layout. Each class owns a list of events. Each event ties an alarm variable, given
 * by fully qualified name and offset, to an object id, a notify type and a delay. Write turns
 * every alarm variable name into a uid through the supplied UidMapper, so names become uids only
 * when the class is serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
    public class BacnetNotificationClassEvent
    {
        private FqNameAndOffset m_AlarmPoint;
        private uint m_ObjectId;
        private byte m_NotifyType;
        private TimeSpan m_TimeDelay;

        public FqNameAndOffset AlarmPoint
        {
            get { return m_AlarmPoint; }
            set { m_AlarmPoint = value; }
        }

        public uint ObjectId
        {
            get { return m_ObjectId; }
            set { m_ObjectId = value; }
        }

        public byte NotifyType
        {
            get { return m_NotifyType; }
            set { m_NotifyType = value; }
        }

        public TimeSpan TimeDelay
        {
            get { return m_TimeDelay; }
            set { m_TimeDelay = value; }
        }

        /// <summary>
        /// Only the alarm point and the object id are set here. NotifyType starts at 0 and
        /// TimeDelay at zero until they are assigned.
        /// </summary>
        public BacnetNotificationClassEvent(FqNameAndOffset alarmPoint, uint objectId)
        {
            m_AlarmPoint = alarmPoint;
            m_ObjectId = objectId;
        }
    }

    public class BacnetNotificationClass
    {
        private uint m_ClassId, m_ObjectId;
        private string m_ObjectName, m_Description;
        private byte m_NormalPriority, m_OffNormalPriority;
        /// <summary>
        /// The list is created empty and exposed without a setter, so callers fill it through the
        /// Events getter.
        /// </summary>
        private List<BacnetNotificationClassEvent> m_Events = new List<BacnetNotificationClassEvent>();

        public uint ClassId
        {
            get { return m_ClassId; }
            set { m_ClassId = value; }
        }

        public List<BacnetNotificationClassEvent> Events
        {
            get { return m_Events; }
        }

        public uint ObjectId
        {
            get { return m_ObjectId; }
            set { m_ObjectId = value; }
        }

        public string ObjectName
        {
            get { return m_ObjectName; }
            set { m_ObjectName = value; }
        }

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public byte NormalPriority
        {
            get { return m_NormalPriority; }
            set { m_NormalPriority = value; }
        }

        public byte OffNormalPriority
        {
            get { return m_OffNormalPriority; }
            set { m_OffNormalPriority = value; }
        }

        public BacnetNotificationClass(uint objectId, string objectName, string description, uint classId)
        {
            m_ObjectId = objectId;
            m_ClassId = classId;
            m_ObjectName = objectName;
            m_Description = description;
        }

        /// <summary>
        /// Takes the byte order as an argument instead of from an image. The layout is: object id,
        /// class id, name and description as terminated strings, off-normal priority, normal
        /// priority, event count, then one record per event.
        /// </summary>
        public void Write(Endianness endianness, UidMapper uidMapper, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt32(endianness, m_ObjectId, bw);
            GenericBitConverter.WriteUInt32(endianness, m_ClassId, bw);
            GenericBitConverter.WriteTerminatedString(endianness, m_ObjectName, true, bw);
            GenericBitConverter.WriteTerminatedString(endianness, m_Description, true, bw);
            // Off-normal priority is written before normal priority, the reverse of the property
            // order. A reader must follow this order.
            GenericBitConverter.WriteUInt8(endianness, m_OffNormalPriority, bw);
            GenericBitConverter.WriteUInt8(endianness, m_NormalPriority, bw);
            GenericBitConverter.WriteUInt32(endianness, (uint)m_Events.Count, bw);
            for (int i = 0; i < Events.Count; ++i)
            {
                GenericBitConverter.WriteUInt32(endianness, m_Events[i].ObjectId, bw);
                // The alarm variable name is mapped to its uid, with uint.MaxValue passed as the
                // second argument. The offset within the variable follows in the next field.
                uint uid = uidMapper.GetUidByFqName(m_Events[i].AlarmPoint.VariableFqName, uint.MaxValue);
                GenericBitConverter.WriteUInt32(endianness, uid, bw);
                GenericBitConverter.WriteUInt32(endianness, m_Events[i].AlarmPoint.Offset, bw);
                GenericBitConverter.WriteUInt8(endianness, m_Events[i].NotifyType, bw);
                // The delay is stored in whole seconds with the fraction dropped, so 1.9 s becomes
                // 1. Each event record is 4+4+4+1+4 = 17 bytes.
                GenericBitConverter.WriteUInt32(endianness, (uint)m_Events[i].TimeDelay.TotalSeconds, bw);
            }
        }
    }
}
