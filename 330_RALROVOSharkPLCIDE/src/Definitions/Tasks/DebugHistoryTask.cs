/*
 * Keeps an array of every history log document in the solution and passes each runtime data
 * fragment from the debug task to all of them. The array is rebuilt when the solution loads and
 * whenever a history log item is added or removed. During the data notification phase, every
 * record is offered to every document in turn.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	static class DebugHistoryTask
	{
		/// <summary>
		/// GetHistories replaces this field with a whole new array and never edits it in place.
		/// </summary>
		static HistoryLogDocument[] m_Histories = null;

		[EventSubscription]
		static private readonly IDisposable m_UpdateHistoriesOnStart =
			SolutionEvents.SolutionLoadedEvent.Subscribe(x =>
				{
					GetHistories();
				});

		[EventSubscription]
		static private readonly IDisposable m_UpdateHistories =
			 SolutionEvents.ItemAddedEvent.Subscribe(x =>
				 {
					 if (x.IsItem("historylog"))
					 {
						 GetHistories();
					 }
				 });

		[EventSubscription]
		static private readonly IDisposable m_UpdateHistories2 =
			 SolutionEvents.ItemRemovedEvent.Subscribe(x =>
				 {
					 if (x.IsItem("historylog"))
					 {
						 GetHistories();
					 }
				 });

		static void GetHistories()
		{
			// Builds a fresh array from the global solution_items lookup and swaps it in
			// atomically, so a concurrent data update iterates one complete array.
			Interlocked.Exchange(ref m_Histories,
							((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"])
								.OfType<Item>()
								.WhereIsItem("historylog")
								.Select(history => (HistoryLogDocument)ItemProperties.DocumentProperty.Get(history))
								.ToArray());
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.DebugTask.DataNotificationPhase", "RALROVO.SharkPLC.IDE.Definitions.DebugTask.DataFilter", 70)]
		private static void DataVariableModelValuesUpdate(IEnumerable<RuntimeStateFragment> filtereddata)
		{
			// The exchange with identical arguments just reads the current array; the loop keeps
			// that array even if GetHistories swaps in another one meanwhile.
			foreach (var candidateLogItem in Interlocked.CompareExchange(ref m_Histories, m_Histories, m_Histories))
			{
				foreach (var record in filtereddata)
				{
					// A probe is built from each record's variable and source PLC. Every document
					// gets every record, and the Try call leaves it to the document to take or
					// skip it.
					var probe = VariableProbe.Create(record.Variable, record.SourcePlc);
					candidateLogItem.TryAddValue(record.Timestamp, probe, record.Value);
				}
			}
		}

		private static object m_DummyObject = new object();
	}
}
