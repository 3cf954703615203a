/*
 * Declares PerformChanges as a refactoring task step through TaskAttribute. It receives the root
 * chunk and units, checks whether the current task instance has failures, and returns an empty
 * item sequence in both branches.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

internal static class RefactorTaskScada
{
	[TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask", 13)]
	private static IEnumerable<Item> PerformChanges(RefactorChunk rootChunk, IEnumerable<Item> units)
	{
		if (ApplicationModel.Infrastructure.TaskInstance.Current.SomeFailed())
		{
			return Enumerable.Empty<Item>();
		}
		return Enumerable.Empty<Item>();
	}
}
