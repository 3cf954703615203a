/*
 * A per-project engine that takes periodic snapshots of registered properties as records and
 * writes them to history files. KickFileHistorySaving, called from the pulse thread, takes a lock
 * on the SaveGroup, asks it for a due batch and queues the batch as an array. The
 * ThreadWorkerQueue later passes queued batches to SaveRecords, which writes through
 * FileHistoryWriter. When overflow buffers are configured, a failed batch is kept in a
 * FileDataBuffer and written back first on a later call. A read-only configuration turns off
 * collection, headers and saving.
 */
using RALROVO.Core.Multithreading;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.DataBuffer;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	internal class ProjectFileHistoryEngine
	{
		private ThreadWorkerQueue<ValueRecord[]> m_RecordsToSaveQueue;
		private SaveGroup m_SaveGroup;
		private FileHistoryWriter m_HistoryWriter;
		/// <summary>
		/// Null unless overflow buffers are enabled with a non-empty path.
		/// </summary>
		private IDataBuffer<List<ValueRecord>> m_Buffer;

		private RALROVO.SCADA.Shared.Data.Project m_Project;
		private ProjectFileHistoryConfiguration m_FileHistoryConfiguration;

		public ProjectFileHistoryEngine(ProjectFileHistoryConfiguration historyConfiguration, RALROVO.SCADA.Shared.Data.Project project)
		{
			// ProjectFileHistoryEngines catches and traces this exception, so the project runs
			// without an engine.
			if (historyConfiguration == null || string.IsNullOrEmpty(historyConfiguration.Path))
			{
				throw new ArgumentNullException("historyConfiguration");
			}

			m_FileHistoryConfiguration = historyConfiguration;
			m_HistoryWriter = new FileHistoryWriter(historyConfiguration.Path, historyConfiguration.ForceUseLocalTime, historyConfiguration.SingleFilePeriod);
			m_RecordsToSaveQueue = new ThreadWorkerQueue<ValueRecord[]>(SaveRecords, 50);
			m_SaveGroup = new SaveGroup(historyConfiguration.SaveInterval);
			m_Project = project;

			if (historyConfiguration.FileOverflowBuffersEnabled && historyConfiguration.PathForOverflowBuffers.Length > 0)
			{
				// One buffer location per project: the overflow path without its trailing
				// separator, then a separator and the project id, so "buf/" and "buf" both give
				// "buf/{id}" where the separator is '/'.
				m_Buffer = new FileDataBuffer<List<ValueRecord>>(string.Format("{0}{1}{2}",
					historyConfiguration.PathForOverflowBuffers.TrimEnd(System.IO.Path.DirectorySeparatorChar), System.IO.Path.DirectorySeparatorChar, project.Id.ToString()), historyConfiguration.OverflowBuffersMaxSize);
			}
		}

		/// <summary>
		/// Saves the data returning whether the data was transferred or not. Fails when there is nothing to send.
		/// </summary>
		private bool SaveRecords(IEnumerable<ValueRecord[]> recordsLists)
		{
			bool saved = false;

			if(m_FileHistoryConfiguration.ReadOnly)
			{
				return true;
			}

			// Buffered data goes first: when the buffer returns records, this call writes only
			// those, tells the buffer whether all were written and returns false. The current
			// batches are left untouched in that case, and an error in this step makes the method
			// try the current batches instead.
			if (m_Buffer != null)
			{
				try
				{
					List<ValueRecord> records = m_Buffer.GetData();
					if (records != null && records.Count > 0)
					{
						bool isDataSent = m_HistoryWriter.SaveData(records, m_SaveGroup) == records.Count;

						m_Buffer.TreatGetDataResponse(isDataSent);
						return false;
					}
				}
				catch
				{
				}
			}

			foreach (ValueRecord[] recordList in recordsLists)
			{
				var valueRecords = new List<ValueRecord>(recordList);
				try
				{
					// Counts as saved only when the writer reports every record written, so a
					// partial write is a failure.
					saved = (m_HistoryWriter.SaveData(valueRecords, m_SaveGroup) == valueRecords.Count);
					if (saved)
					{
						return true;
					}
				}
				catch (Exception e)
				{
					ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
							"Cannot save data of project {0} to file: {1}", m_Project.Name, e);
				}

				// A failed batch is kept in the overflow buffer and reported as handled; without a
				// buffer the loop moves to the next batch, and false comes back when none was
				// saved.
				if (!saved && m_Buffer != null)
				{
					m_Buffer.SaveData(valueRecords);
					return true;
				}
			}
			return false;
		}

		internal void AddProperty_ThreadSave(FileHistorySettingsValueProperty valueProperty)
		{
			// Read-only engines register nothing, so their SaveGroup never produces records.
			if(m_FileHistoryConfiguration.ReadOnly)
			{
				return;
			}

			lock (m_SaveGroup)
			{
				m_SaveGroup.AddProperty_ReqFileHistoryEngineLock(valueProperty);
			}
		}

		internal void KickFileHistorySaving(DateTime utcNow)
		{
			if(m_FileHistoryConfiguration.ReadOnly)
			{
				return;
			}

			// AddProperty_ThreadSave takes the same lock, so the property list cannot change while
			// a batch is being built.
			lock (m_SaveGroup)
			{
				IEnumerable<ValueRecord> savingValueRecords = m_SaveGroup.KickSave_ReqFileHistoryEngineLock(utcNow);
				if (savingValueRecords != null)
				{
					if (savingValueRecords is List<ValueRecord>)
					{
						m_RecordsToSaveQueue.Add(((List<ValueRecord>)savingValueRecords).ToArray());
					}
					else
					{
						m_RecordsToSaveQueue.Add(new List<ValueRecord>(savingValueRecords).ToArray());
					}
				}
			}
		}

		internal void InitializeOnProjectStarted(RALROVO.SCADA.Shared.Data.Project project)
		{
			// Only the engine of the started project writes a header, and only when it is not
			// read-only.
			if ((m_Project.Id == project.Id) && !m_FileHistoryConfiguration.ReadOnly)
			{
				m_HistoryWriter.WriteFileHeader(m_SaveGroup);
			}
		}
	}
}
