/*
 * Defines the shared part of every task record in the tasks section and the factory that reads one
 * back. Write emits the task type, id, priority, a 32-bit category and the programs the task
 * executes, each as a VM UID and flags; subclasses then append their own data. ReadFromStream
 * reads the same header and builds the concrete type from the type byte and the section version.
 * It then attaches the exec list and calls ReadDescendatData, so the subclass consumes the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Names a program a task runs, together with its flags. The name becomes a VM UID only when
    /// the task is written.
    /// </summary>
    public struct ExecInfo
    {
        public string FqName;
        public ExecFlags Flags;

        public ExecInfo(string fqName, ExecFlags flags)
        {
            FqName = fqName;
            Flags = flags;
        }

        public override string ToString()
        {
            return string.Format("{0}, flags: {1}", FqName, Flags);
        }
    }

    public abstract class Task : ImagePartBase
    {
        private byte m_Priority;
        private byte m_Id;
        private TaskCategory m_Category;
        /// <summary>
        /// Programs run by the task, written in list order. The internal setter lets ReadFromStream
        /// attach the list it read.
        /// </summary>
        private List<ExecInfo> m_Execs;

        /// <summary>
        /// Its value is the byte written first, and the one ReadFromStream uses to choose the
        /// subclass.
        /// </summary>
        protected abstract TaskType GetTaskType();

        public byte Id
        {
            get
            {
                return m_Id;
            }
        }

        public TaskCategory Category
        {
            get { return m_Category; }
        }

        public List<ExecInfo> Execs
        {
            get { return m_Execs; }
            internal set { m_Execs = value; }
        }

        public Task(SharkExecutableImage image, byte id, byte priority, TaskCategory category)
            : base(image)
        {
            m_Id = id;
            m_Priority = priority;
            m_Category = category;
            m_Execs = new List<ExecInfo>();
        }

        public virtual void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)GetTaskType(), bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_Id, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_Priority, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Category, bw);
            // The header is 9 bytes and each exec adds 8, so a task with two execs has 25 bytes
            // before its subclass data.
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_Execs.Count, bw);
            foreach (ExecInfo execInfo in m_Execs)
            {
                // A UID of 0 is treated as an unresolved program name. The check runs after that
                // exec's UID and flags are written, so those bytes are already in the stream when
                // it throws.
                uint uid = uidMapper.GetUidByFqName(execInfo.FqName, 0);
                GenericBitConverter.WriteUInt32(Image.Endianness, uid, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)execInfo.Flags, bw);
                if (uid == 0)
                {
                    throw new ArgumentException(String.Format("Unknown UID of a program {0}.", execInfo.FqName));
                }
            }
        }

        public virtual void Read(BinaryReader br)
        {
            // not used - instead static method used
        }

        static internal Task ReadFromStream(SharkExecutableImage image, BinaryReader br, bool strippedImage, ulong sectionVersion)
        {
            TaskType taskType = (TaskType)GenericBitConverter.ReadUInt8(image.Endianness, br);
            byte id = GenericBitConverter.ReadUInt8(image.Endianness, br);
            byte priority = GenericBitConverter.ReadUInt8(image.Endianness, br);
            TaskCategory category = (TaskCategory)GenericBitConverter.ReadUInt32(image.Endianness, br);

            ushort execCount = GenericBitConverter.ReadUInt16(image.Endianness, br);
            List<ExecInfo> execs = new List<ExecInfo>();
            for (uint i = 0; i < execCount; i++)
            {
                uint execUID = GenericBitConverter.ReadUInt32(image.Endianness, br);
                // Without a UidMapper the names stay empty; with one, each name is whatever the
                // mapper returns for the UID.
                string fqName = image.UidMapper != null ? image.UidMapper.TryGetFqNameByUid(execUID) : ""; // local file does not have FQ names
                ExecFlags flags = (ExecFlags)GenericBitConverter.ReadUInt32(image.Endianness, br);
                execs.Add(new ExecInfo(fqName, flags));
            }

            // The zero period, zero sleep and null or empty event data given to the constructors
            // are replaced by ReadDescendatData. An unrecognised type byte leaves task null, which
            // is returned without reading any further bytes.
            Task task = null;
            switch (taskType)
            {
                case TaskType.Cyclic:
                    task = new CyclicTask(image, id, priority, category, TimeSpan.FromTicks(0));
                    break;
                case TaskType.Event:
                    // Version 2 and above use the multi-variable event layout, and older versions
                    // the single-variable one. The version must match the writer, or the remaining
                    // bytes are misread.
                    if (sectionVersion >= 2)
                    {
                        task = new EventTaskV2(image, id, priority, category, null);
                    }
                    else
                    {
                        task = new EventTask(image, id, priority, category, "", EventTaskTriggerCondition.FallingEdge);
                    }
                    break;
                case TaskType.Freewheeling:
                    task = new FreewheelingTask(image, id, priority, category, 0);
                    break;
            }

            if (task != null)
            {
                task.Execs = execs;
                task.ReadDescendatData(br);
            }
            return task;
        }

        /// <summary>
        /// The default reads nothing, for task types whose record ends at the common header.
        /// </summary>
        public virtual void ReadDescendatData(BinaryReader br)
        {
        }
    }
}
