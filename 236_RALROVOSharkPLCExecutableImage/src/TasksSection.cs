/*
 * Collects the image's tasks in two lists, normal tasks with category 0 and exception-state tasks
 * with any other category, and writes them as one section. WriteContent writes the normal tasks as
 * a byte count followed by their records. It then expands each exception-state task into one
 * record per category bit it sets, each preceded by that bit's index. ReadContent reads both parts
 * back through Task.ReadFromStream, passing the section version that selects the event task
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class TasksSection : ImageSection
    {
        private readonly List<Task> m_NormalTasks;
        private readonly List<Task> m_ExceptionStateTasks;

        /// <summary>
        /// Read-only views over the live lists; tasks are added only through AddTask.
        /// </summary>
        public ReadOnlyCollection<Task> NormalTasks
        {
            get { return m_NormalTasks.AsReadOnly();}
        }

        public ReadOnlyCollection<Task> ExceptionStateTasks
        {
            get { return m_ExceptionStateTasks.AsReadOnly();}
        }

        public TasksSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion)
            : base(image, sectionCustomDataLikeVersion, 0x54534B53u)
        {
            m_NormalTasks = new List<Task>();
            m_ExceptionStateTasks = new List<Task>();
        }

        public void AddTask(Task task)
        {
            if (task == null)
                return;

            // A null task is ignored without error. Otherwise the section becomes the task's
            // parent before the task is filed.
            task.SetParent(this);

            // Any nonzero category, whatever bits it sets, sends the task to the exception-state
            // list.
            if (task.Category == 0) // normal tasks
            {
                m_NormalTasks.Add(task);
            }
            else
            {
                m_ExceptionStateTasks.Add(task);
            }
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenerateNormalTasks(bw, uidMapper);
            GenerateExceptionStateTasks(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // Counts are one byte, so each part holds at most 255 records. The existing lists are
            // cleared first, so a read replaces their contents.
            byte regularTaskCnt = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            
            m_NormalTasks.Clear();
            for (uint i = 0; i < regularTaskCnt; i++)
            {
                m_NormalTasks.Add(Task.ReadFromStream(Image, br, strippedImage, m_SectionCustomDataLikeVersion));
            }

            byte exceptionStateTasksCnt = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            
            m_ExceptionStateTasks.Clear();
            for (uint i = 0; i < exceptionStateTasksCnt; i++)
            {
                // not used in current implementation
                GenericBitConverter.ReadUInt8(Image.Endianness, br);
                m_ExceptionStateTasks.Add(Task.ReadFromStream(Image, br, strippedImage, m_SectionCustomDataLikeVersion));
            }
        }

        private void GenerateExceptionStateTasks(BinaryWriter bw, UidMapper uidMapper)
        {
            Dictionary<int, Task> trappedExceptionTasks = new Dictionary<int, Task>();
            foreach (Task task in m_ExceptionStateTasks)
            {
                int category = (int)task.Category;
                // Each set bit of the category is an exception slot. A category of 0x5 yields keys
                // 0 and 2, so that task is written twice. A later task with an overlapping bit
                // replaces the earlier one for that slot.
                for (int i = 0; i < 32; ++i)
                {
                    if ((category & (1 << i)) != 0)
                    {
                        trappedExceptionTasks[i] = task;
                    }
                }
            }

            // The count is of slots, not of tasks, which is why ReadContent reads one slot byte
            // before each exception-state task.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)trappedExceptionTasks.Count, bw);
            foreach (KeyValuePair<int, Task> kvp in trappedExceptionTasks)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)kvp.Key, bw);
                kvp.Value.Write(bw, uidMapper);
            }
        }

        private void GenerateNormalTasks(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_NormalTasks.Count, bw);
            foreach (Task task in m_NormalTasks)
            {
                task.Write(bw, uidMapper);
            }
        }

        /// <summary>
        /// Starts at 0, so the result is 0 when there are no tasks. Ids from both lists count.
        /// </summary>
        internal byte GetMaxTaskId()
        {
            byte maxTaskId = 0;

            foreach (Task task in m_NormalTasks)
            {
                if (maxTaskId < task.Id)
                    maxTaskId = task.Id;
            }

            foreach (Task task in m_ExceptionStateTasks)
            {
                if (maxTaskId < task.Id)
                    maxTaskId = task.Id;
            }

            return maxTaskId;
        }
    }
}
