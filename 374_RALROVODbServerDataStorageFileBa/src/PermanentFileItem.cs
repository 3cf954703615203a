/*
 * Ties one permanent file to its current index, its state and a modification tracker, and owns the
 * process-wide index factory. The static constructor builds that factory once from configuration,
 * so every item shares it and AddVariableToIndexFactory registers names with it. Merge,
 * ReloadIndex and WriteIndex delegate to the permanent file, and Merge and ReloadIndex replace the
 * held index with the one the file produces.
 */
using RALROVO.Core.Configuration;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public class PermanentFileItem
    {
        private static readonly IIndexFactory m_IndexFactory;
        /// <summary>
        /// The factory type name comes from the IndexFactoryType setting and is created through
        /// Type.GetType and Activator; if that fails, the exception surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        static PermanentFileItem()
        {
            string type = AppSettingsGetter.GetString("IndexFactoryType", "RALROVO.Db.Server.DataStorage.FileBackend.IndexFactory");
            bool cached = AppSettingsGetter.GetBool("CacheMaxGtTime", false);
            m_IndexFactory = (IIndexFactory)Activator.CreateInstance(Type.GetType(type));
            m_IndexFactory.CacheMaxGtTimes = cached;
            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Index type: '{0}'", m_IndexFactory.IndexType);
            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Max GT cached: {0}", cached ? "true" : "false");
        }

        // nb: new index format
        internal static IIndexFactory IndexFactory
        {
            get { return m_IndexFactory; }
        }

        public static void AddVariableToIndexFactory(VariableId variableId)
        {
            m_IndexFactory.AddVariableName(variableId.Value);
        }

        private PermanentFile m_PermanentFile;
        private IDataFileIndex m_Index;
        private PermanentFileModificationTracker m_ModificationTracker;
        private PermanentFileState m_State;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public PermanentFileItem(PermanentFile permanentFile, PermanentFileState state)
            : this(permanentFile, state, null)
        { }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public PermanentFileItem(PermanentFile permanentFile, PermanentFileState state, IDataFileIndex index)
        {
            m_PermanentFile = permanentFile;
            m_Index = index;
            m_State = state;
            // The tracker lives beside the file under its base name plus '_mods', so base name
            // 'pf1' gives 'pf1_mods', and it uses the index file size and growth.
            m_ModificationTracker = new PermanentFileModificationTracker(
                permanentFile.BasePath, 
                permanentFile.BaseFileName + "_mods",
                PermanentFile.IndexFileSize,
                PermanentFile.IndexFileGrowth);
        }

        public PermanentFile PermanentFile
        {
            get { return m_PermanentFile; }
        }

        public IDataFileIndex Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public PermanentFileModificationTracker ModificationTracker
        {
            get { return m_ModificationTracker; }
        }

        public PermanentFileState State
        {
            get { return m_State; }
            internal set { m_State = value; }
        }

        public void Merge(PermanentFileItem persistentData, IEnumerable<TimeLine> timeLines, int chunkValueCount, int regionValueCount, bool saveFullIndex)
        {
            // After the call, Index holds the index produced by the merge; references taken from
            // Index beforehand still point to the old one.
            if (m_PermanentFile == null) { throw new NullReferenceException("m_PermanentFile"); }

            // nb: index is internal state, so it will be updated here
            m_PermanentFile.Merge(persistentData, timeLines, chunkValueCount, regionValueCount, out m_Index, saveFullIndex);
        }

        /// <summary>
        /// The written flag from the file is discarded, and the given index is not stored in this
        /// item.
        /// </summary>
        internal void WriteIndex(IDataFileIndex index)
        {
            Boolean written;
            m_PermanentFile.WriteFileIndex(index, out written);
        }

        public void ReloadIndex()
        {
            m_Index = m_PermanentFile.ReadFileIndex();
        }

        /// <summary>
        /// Does nothing while no index is held.
        /// </summary>
        public void CloseIndex()
        {
            if (m_Index != null)
            {
                m_Index.Close();
            }
        }

        public override string ToString()
        {
            return string.Format("PF:{0}, State:{1}", m_PermanentFile, m_State);
        }
    }
}
