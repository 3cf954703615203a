/*
 * Holds the VM execution limits of a Shark image and writes them as a section whose length grows
 * with its custom version. The first two bytes come from the TasksSection passed through the
 * internal Tasks setter, which must be set before WriteContent runs. They are followed by the call
 * and computation stack depths. Version 2 adds an exception-enable flag. Version 3 adds the
 * instruction count between runtime checks, the maximum runtime and the sleep after it, both in
 * whole milliseconds. ReadContent mirrors that layout but discards the two task bytes.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Execution params section is required for SharkPlc exe
    /// </summary>
    public class ExecutionParamsSection : ImageSection
    {
        private TasksSection m_Tasks;
        private ushort m_MaxCallStackDepth;
        private ushort m_MaxCompStackDepth;

        /// <summary>
        /// Defaults to true in the short constructor. It is written and read only when the custom
        /// version is 2 or more, so reading a version 1 section keeps the constructor's value.
        /// </summary>
        private bool m_EnableExecExceptions; //version 2

        /// <summary>
        /// These three are stored only from version 3 on. For older versions they keep their
        /// initial zero values after reading.
        /// </summary>
        private uint m_InstructionCountForMaxRuntimeCheck;  //version 3
        private TimeSpan m_MaxRuntime = TimeSpan.Zero;      //version 3
        private TimeSpan m_SleepAfterMaxRuntime = TimeSpan.Zero;      //version 3

        public bool EnableExecExceptions
        {
            get { return m_EnableExecExceptions; }
            set { m_EnableExecExceptions = value; }
        }

        public ushort MaxCallStackDepth
        {
            get { return m_MaxCallStackDepth; }
            set { m_MaxCallStackDepth = value; }
        }

        public ushort MaxCompStackDepth
        {
            get { return m_MaxCompStackDepth; }
            set { m_MaxCompStackDepth = value; }
        }

        public uint InstructionCountForMaxRuntimeCheck
        {
            get { return m_InstructionCountForMaxRuntimeCheck; }
            set { m_InstructionCountForMaxRuntimeCheck = value; }
        }

        public TimeSpan MaxRuntime
        {
            get { return m_MaxRuntime; }
            set { m_MaxRuntime = value; }
        }

        public TimeSpan SleepAfterMaxRuntime
        {
            get { return m_SleepAfterMaxRuntime; }
            set { m_SleepAfterMaxRuntime = value; }
        }

        /// <summary>
        /// Write-only link. WriteContent dereferences it for the task counts and the max id, so it
        /// must be assigned before the section is written.
        /// </summary>
        internal TasksSection Tasks
        {
            set
            {
                m_Tasks = value;
            }
        }

        public ExecutionParamsSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion)
            : base(image, sectionCustomDataLikeVersion, 0x4550524Du)
        {
            m_MaxCallStackDepth = 0;
            m_MaxCompStackDepth = 0;
            m_EnableExecExceptions = true;
        }

        public ExecutionParamsSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, ushort maxCallStackDepth, ushort maxCompStackDepth, bool enableExecExceptions)
            : base(image, sectionCustomDataLikeVersion, 0x4550524Du)
        {
            m_MaxCallStackDepth = maxCallStackDepth;
            m_MaxCompStackDepth = maxCompStackDepth;
            m_EnableExecExceptions = enableExecExceptions;
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The normal and exception-state lists together may hold at most 0x40 (64) tasks. With
            // 65 tasks this throws before anything is written.
            if ((m_Tasks.NormalTasks.Count + m_Tasks.ExceptionStateTasks.Count) > 0x40)
            {
                throw new ArgumentException("Too many tasks defined.");
            }

            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Tasks.NormalTasks.Count, bw);
            // The largest task id over both lists follows the count, which covers normal tasks
            // only.
            GenericBitConverter.WriteUInt8(Image.Endianness, m_Tasks.GetMaxTaskId(), bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_MaxCallStackDepth, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_MaxCompStackDepth, bw);

            if (m_SectionCustomDataLikeVersion > 1)
            {
                GenericBitConverter.WriteBool(Image.Endianness, m_EnableExecExceptions, bw);

                // section version 3+
                if (m_SectionCustomDataLikeVersion > 2)
                {
                    GenericBitConverter.WriteUInt32(Image.Endianness, m_InstructionCountForMaxRuntimeCheck, bw);
                    // The cast drops any fraction of a millisecond, so a MaxRuntime of 2.7 ms is
                    // written as 2.
                    GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_MaxRuntime.TotalMilliseconds, bw);
                    GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_SleepAfterMaxRuntime.TotalMilliseconds, bw);
                }
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            //only skip numbers of tasks
            GenericBitConverter.ReadUInt8(Image.Endianness, br);
            GenericBitConverter.ReadUInt8(Image.Endianness, br);

            m_MaxCallStackDepth = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_MaxCompStackDepth = GenericBitConverter.ReadUInt16(Image.Endianness, br);

            if (m_SectionCustomDataLikeVersion > 1)
            {
                // The flag is read and stored in EnableExecExceptions.
                m_EnableExecExceptions = GenericBitConverter.ReadBool(Image.Endianness, br);

                // section version 3+
                if (m_SectionCustomDataLikeVersion > 2)
                {
                    m_InstructionCountForMaxRuntimeCheck = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    // Values come back as whole milliseconds, so a runtime written from 2.7 ms
                    // reads back as 2 ms.
                    m_MaxRuntime = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                    m_SleepAfterMaxRuntime = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                }
            }
        }
    }
}
