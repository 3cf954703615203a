/*
 * Connects a project's file-history configuration to FileHistoryWriter through a background queue.
 * Callers register properties into a shared SaveGroup and kick it with the current time; batches
 * the group returns are queued, and the queue's worker hands them to SaveRecords. SaveRecords
 * first drains any data held in an optional file overflow buffer, then writes queued batches and
 * stores a batch in the buffer when writing fails. All access to the SaveGroup goes through a lock
 * on it, and a read-only configuration turns every write path into a no-op.
 */
using RALROVO.Core.Multithreading;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.DataBuffer;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
    internal class ProjectFileHistoryEngine
    {
        private ThreadWorkerQueue<ValueRecord[]> m_RecordsToSaveQueue;
        private SaveGroup m_SaveGroup;
        private FileHistoryWriter m_HistoryWriter;
        private IDataBuffer<List<ValueRecord>> m_Buffer;
        private Project m_Project;
        private ProjectFileHistoryConfiguration m_FileHistoryConfiguration;
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<ProjectFileHistoryEngine>();

        public ProjectFileHistoryEngine(ProjectFileHistoryConfiguration historyConfiguration, Project project)
        {
            if (historyConfiguration == null || string.IsNullOrEmpty(historyConfiguration.Path))
            {
                // An empty path counts as missing, because the writer builds file names from it.
                throw new ArgumentNullException("historyConfiguration");
            }

            m_FileHistoryConfiguration = historyConfiguration;
            m_HistoryWriter = new FileHistoryWriter(historyConfiguration.Path, historyConfiguration.ForceUseLocalTime, historyConfiguration.SingleFilePeriod);
            // SaveRecords runs as the queue's worker callback, receiving queued batches as an
            // enumeration.
            m_RecordsToSaveQueue = new ThreadWorkerQueue<ValueRecord[]>(SaveRecords, 50);
            m_SaveGroup = new SaveGroup(historyConfiguration.SaveInterval);
            m_Project = project;
            
            if (historyConfiguration.FileOverflowBuffersEnabled && historyConfiguration.PathForOverflowBuffers.Length > 0)
            {
                // Each project gets its own buffer folder, named by project id, under the
                // configured overflow path.
                m_Buffer = new FileDataBuffer<List<ValueRecord>>($"{historyConfiguration.PathForOverflowBuffers.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}{project.Id.ToString()}", historyConfiguration.OverflowBuffersMaxSize);
            }
        }

        private bool SaveRecords(IEnumerable<ValueRecord[]> recordsLists)
        {
            bool savingResult = false;

            if (m_FileHistoryConfiguration.ReadOnly)
            {
                // Read-only projects report success without touching any file.
                return true;
            }

            /*
             * Saving data into files with m_HistoryWriter from recordsLists or to the file Buffer restored by DataBuffer.
             */

            if (m_Buffer != null)
            {
                try
                {
                    var records = m_Buffer.GetData();
                    if (records != null && records.Count > 0)
                    {
                        // The buffer is told whether the whole buffered batch was written, so it
                        // can keep the data when it was not; false is returned right after, and
                        // queued batches are not written in this call.
                        m_Buffer.TreatGetDataResponse(m_HistoryWriter.SaveData(records, m_SaveGroup) == records.Count);
                        return false;
                    }
                }
                catch
                {
                }
            }

            // The method returns after the first batch that is either written or moved to the
            // buffer; without a buffer, a failed batch is logged and the next one is tried.
            foreach (var records in recordsLists)
            {
                var recordsList = new List<ValueRecord>(records);
                try
                {
                    // Success means SaveData reported as many records as were passed in; an
                    // exception leaves savingResult false.
                    savingResult = m_HistoryWriter.SaveData(recordsList, m_SaveGroup) == recordsList.Count;

                    if (savingResult)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    m_Logger?.LogError("Cannot save data of project {0} to file: {1}", m_Project.Name, e);
                }

                if (!savingResult && m_Buffer != null)
                {
                    m_Buffer.SaveData(recordsList);
                    return true;
                }
            }

            return false;
        }

        internal void AddProperty_ThreadSave(FileHistorySettingsValueProperty valueProperty)
        {
            if (m_FileHistoryConfiguration.ReadOnly)
            {
                return;
            }

            // The SaveGroup methods with the _ReqFileHistoryEngineLock suffix are only called
            // while this lock on m_SaveGroup is held.
            lock (m_SaveGroup)
            {
                m_SaveGroup.AddProperty_ReqFileHistoryEngineLock(valueProperty);
            }
        }

        internal void KickFileHistorySaving(DateTime utcNow)
        {
            if (m_FileHistoryConfiguration.ReadOnly)
            {
                return;
            }

            lock (m_SaveGroup)
            {
                // The group decides from utcNow whether a batch is due; null means nothing to save
                // yet.
                var records = m_SaveGroup.KickSave_ReqFileHistoryEngineLock(utcNow);
                if (records != null)
                {
                    if (records is List<ValueRecord>)
                    {
                        // Batches are copied to arrays before queuing, so the worker keeps its own
                        // copy of the records.
                        m_RecordsToSaveQueue.Add((records as List<ValueRecord>).ToArray());
                    }
                    else
                    {
                        m_RecordsToSaveQueue.Add(new List<ValueRecord>(records).ToArray());
                    }
                }
            }
        }

        internal void InitializeOnProjectStarted(Project project)
        {
            if (project.Id == m_Project.Id && !m_FileHistoryConfiguration.ReadOnly)
            {
                // Writes a fresh header at start-up only for this engine's own project; since it
                // updates the writer's remembered header, the first SaveData with the same columns
                // adds no duplicate.
                m_HistoryWriter.WriteFileHeader(m_SaveGroup);
            }
        }
    }
}
