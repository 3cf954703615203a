using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Written from its callers (419's clone/paste/rename of code units, the close-solution
    /// command, 283's rename, 369's FBD refactoring): actions that wait for a project's next
    /// compilation. When BuildEvents.CompilationFinishedEvent names the project, its actions run on a
    /// background thread, each after its delay (ms; none when not given), in the order they were added, and are dropped;
    /// an action added while they run waits for the next compilation. What the action's bool result
    /// and the code unit (the last unit of the caller's batch) mean to the manager shows in no caller:
    /// the code unit is kept with the action, the result is not read.
    /// </summary>
    public static class PostCompileEventManager
    {
        private sealed class PostCompileAction
        {
            public Item Project;
            public Item CodeUnit;
            public Func<bool> Action;
            public int Delay;
        }

        private static readonly List<PostCompileAction> m_Actions = new List<PostCompileAction>();

        [EventSubscription]
        private static readonly IDisposable m_CompilationFinished =
            Events.BuildEvents.CompilationFinishedEvent.Subscribe(OnCompilationFinished, ThreadOption.BackgroundThread);

        /// <summary>Runs the action on a background thread after the project's next compilation.</summary>
        public static void AddActionBackgroundThread(Item project, Item codeUnit, Func<bool> action, int delay = 0)
        {
            lock (m_Actions)
                m_Actions.Add(new PostCompileAction { Project = project, CodeUnit = codeUnit, Action = action, Delay = delay });
        }

        /// <summary>The projects whose actions wait for a compilation (none: an empty array).</summary>
        public static Item[] GetActionProjectList()
        {
            lock (m_Actions)
                return m_Actions.Select(a => a.Project).Distinct().ToArray();
        }

        /// <summary>
        /// Waits until no action waits any more, at most timeout ms, then drops those still waiting.
        /// </summary>
        public static async Task WaitAndClearActionListAsync(int timeout)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            while (GetActionProjectList().Length > 0 && DateTime.Now < end)
                await Task.Delay(100);

            lock (m_Actions)
                m_Actions.Clear();
        }

        private static void OnCompilationFinished(Item[] projects)
        {
            PostCompileAction[] due;
            lock (m_Actions)
            {
                due = m_Actions.Where(a => projects != null && projects.Contains(a.Project)).ToArray();
                foreach (var action in due)
                    m_Actions.Remove(action);
            }

            foreach (var action in due)
            {
                if (action.Delay > 0)
                    System.Threading.Thread.Sleep(action.Delay);
                action.Action();
            }
        }
    }
}
