/*
 * Lists the lifecycle states of a background task; zero, the default value, is UndefinedTask.
 */
using System.Security.Principal;
using RALROVO.Core.Access.Connections;
using RALROVO.Core.Logging;
using RALROVO.Core.Access;

namespace RALROVO.Core.BackgroundTasks
{
	public enum BackgroundTaskState
  {
    UndefinedTask = 0,
    Queued = 1,
    InProgress = 2,
    Completed = 3,
    Faulted = 4,
    Canceled = 5
  }
}
