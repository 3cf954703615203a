/*
 * Declares the audit client contract and the local queue store. The SQLite store hands out the
 * oldest records together with the last returned id, and removing records up to that id clears
 * exactly that batch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Audit.Shared;


namespace RALROVO.Audit.Client
{
	public interface IAuditClient
	{
		bool IsImplemented();
		bool IsReady();
		void AddRecord(AuditRecord record);
		void AddRecords(List<AuditRecord> records);
		Task<AuditMethodClientResult<GetAuditHistoryOutput>> GetHistoryAsync(GetAuditHistoryInput input, CancellationToken cancellationToken);
		Task<AuditMethodClientResult<GetAuditHistoryFlatOutput>> GetHistoryFlatAsync(GetAuditHistoryInput input, CancellationToken cancellationToken);
		void Dispose();
	}


	public interface IQueueDatabase
	{
		void SaveRecords(List<AuditRecord> records);
		Task<long> GetTotalRecordCount();
		Task<Tuple<List<AuditRecord>, long>> GetFirstRecordsAsync(int count);
		/// <summary>
		/// The SQLite store deletes every record whose id is less than or equal to uptoId.
		/// </summary>
		Task DeleteFirstRecordsAsync(long uptoId);
	}
}
