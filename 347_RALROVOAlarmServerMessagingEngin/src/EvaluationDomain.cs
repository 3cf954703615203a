/*
 * Runs a set of evaluation parts in a loop. RunCycle waits until the earliest part issue time has
 * passed, waits for actions already started, sorts parts so each follows its dependencies, then
 * calls each part's Action once per wave from 0 up to the highest wave reported. Between cycles,
 * actions queued by IssueAction and IssueActionBlock are started asynchronously by RunActions. On
 * an engine state transition, RunCore cycles until every active part approves. It then calls
 * WaitAndServe, which calls CheckState while a background task keeps serving actions. Parts whose
 * Action throws are evicted and skipped until certain transitions clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

using System.Diagnostics;
using System.Security;
using System.Threading;


using RALROVO.AlarmServer;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.ServerAccess;

using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
	public class EvaluationDomain : EnginePart
	{
		private DateTime m_NowTime = DateTime.UtcNow;
		/// <summary>
		/// Absolute time before which RunCycle only serves queued actions and sleeps; it starts at
		/// construction time, so the first cycle evaluates at once.
		/// </summary>
		private DateTime m_NextIssueTime = DateTime.UtcNow;
		/// <summary>
		/// Set when parts are added or marked for removal; SortParts rebuilds m_SortedParts only
		/// while it is true.
		/// </summary>
		private bool m_PartsDirty = false;
		private IDictionary<string, EvaluationPart> m_Parts = new Dictionary<string, EvaluationPart>();
		private IList<EvaluationPart> m_SortedParts = new List<EvaluationPart>();
		/// <summary>
		/// Filled by Populate with top-level parts marked for removal; the next RunCycle drops them
		/// from m_Parts and from the evicted set.
		/// </summary>
		private IList<EvaluationPart> m_ToBeRemovedParts = new List<EvaluationPart>();
		/// <summary>
		/// Parts whose Action threw; they are left out of the wave count, evaluation and transition
		/// polling.
		/// </summary>
		private HashSet<EvaluationPart> m_EvictedParts = new HashSet<EvaluationPart>();
		private volatile bool m_Transition = false;
		/// <summary>
		/// Incremented once per wave; a part whose EvalStep equals it is not run again in that
		/// wave.
		/// </summary>
		private long m_EvaluationCycle = 0;

		/// <summary>
		/// Keyed by part Id, so SortParts can use it both as the visited set and as the ordered
		/// result; adding a second item with the same Id throws.
		/// </summary>
		class MySortedEval : KeyedCollection<string, EvaluationPart>
		{
			protected override string GetKeyForItem(EvaluationPart item)
			{
				return item.Id;
			}
		}

		/// <summary>
		/// Result stays null until RunActions starts the action, and IssueActionBlock polls for it.
		/// </summary>
		private class Tuple
		{
			public Action<EvaluationDomain, Object> Act;
			public Object Param;
			public IAsyncResult Result;
		}
		/// <summary>
		/// Queued actions in issue order, locked on the given object so that issuers and RunActions
		/// can share the list.
		/// </summary>
		private SynchronizedCollection<Tuple> m_Actions = new SynchronizedCollection<Tuple>(new Object());
		/// <summary>
		/// Results of started actions; RunCycle and WaitAndServe wait on them until none is
		/// incomplete, then clear the list.
		/// </summary>
		private SynchronizedCollection<IAsyncResult> m_Results = new SynchronizedCollection<IAsyncResult>(new Object());


		public int CurrentState { get { return ParentEngine.EngineState.GetCurrent(); } }
		public int NextState { get { return ParentEngine.EngineState.GetIssuedNext(); } }
		public bool IsTransition { get { return m_Transition; } private set { m_Transition = value; } }
		public DateTime NowTime { get { return m_NowTime; } private set { m_NowTime = value; } }
		public long EvaluationCycle { get { Contract.Requires(m_EvaluationCycle >= 0); return m_EvaluationCycle; } private set { Contract.Requires(value >= 0); m_EvaluationCycle = value; } }
		public IEnumerable<EvaluationPart> Parts { get { return m_Parts.Values; } }
		public IEnumerable<EvaluationPart> EvictedParts { get { return m_EvictedParts.AsEnumerable(); } }

		public EvaluationDomain() { }
		public EvaluationDomain(string id) : base(id) { }

		/// <summary>
		/// Dictionary.Add throws for a duplicate Id; the dirty flag makes the next pass re-sort.
		/// </summary>
		public void AddPart(EvaluationPart ep)
		{
			Contract.Requires(ep != null);

			m_PartsDirty = true;
			m_Parts.Add(ep.Id, ep);
			ep.InsertToEval(this);
		}

		/// <summary>
		/// Only marks the part; it stays in m_Parts until Populate queues it in m_ToBeRemovedParts
		/// and a later RunCycle removes it.
		/// </summary>
		public void RemovePart(EvaluationPart ep)
		{
			Contract.Requires(ep != null);

			m_PartsDirty = true;
			ep.RemoveFromEval(this);
		}

		/// <summary>
		/// Returns null when the Id is missing or the part is not a T.
		/// </summary>
		public T GetPartByName<T>(string id) where T : EvaluationPart
		{
			EvaluationPart part;
			m_Parts.TryGetValue(id, out part);
			return part as T;
		}

		public T GetEnginePartByName<T>(string id) where T : EnginePart
		{
			return ParentEngine.GetPartByName<T>(id);
		}

		/// <summary>
		/// Queues the action without waiting for it; it throws once the engine is stopping and
		/// otherwise returns true.
		/// </summary>
		public bool IssueAction(Action<EvaluationDomain, object> act, object parameter)
		{
			Contract.Requires(act != null);

			if (IsStopping)
			{
				throw new ApplicationException();
			}

			var tuple = new Tuple();

			tuple.Act = act;
			tuple.Param = parameter;

			m_Actions.Add(tuple);

			return true;
		}

		/// <summary>
		/// Queues the action with a null parameter, polls every 10 ms until RunActions has started
		/// it, then blocks until the asynchronous call completes.
		/// </summary>
		public void IssueActionBlock(Action<EvaluationDomain, object> act)
		{
			Contract.Requires(act != null);
			
			if (IsStopping)
			{
				throw new ApplicationException();
			}

			var tuple = new Tuple();

			tuple.Act = act;

			m_Actions.Add(tuple);

			while (tuple.Result == null)
			{
				System.Threading.Thread.Sleep(10);
			}

			tuple.Result.AsyncWaitHandle.WaitOne();
		}

		protected override void RunCore()
		{
			MessagingEngineTrace.LogInformation(Id, "entered the engine");

			MessagingTraces.Engine.StartLogicalOperation(Id);

			do
			{
				IsTransition = false;

				// Endless loop while inside progression state
				RunCycle();

				while (!ParentEngine.EngineState.IsTransition())
				{
					RunCycle();
				}
				// End of inside progression state


				// State transition initiated

				IsTransition = true;

				// Approval is reset so that only approvals given during the transition cycles
				// count; the base Action sets it on every run.
				foreach (var p in Parts)
				{
					p.StateTransitionApproved = false;
				}

				// Run until all parts have finished transition

				bool ended = false;

				do
				{
					// Run cycles while awaiting parts
					ended = true;

					RunCycle();

					// Poll all parts about the end of transition

					foreach (var p in Parts)
					{
						// Evicted parts and parts marked for removal cannot approve, so they are
						// left out of the check.
						if (!m_EvictedParts.Contains(p) && ! p.MarkedForRemoval)
						{
							ended &= p.StateTransitionApproved;
						}
					}
				} while (!ended);

				// Computed before WaitAndServe calls CheckState, so it uses the state values as
				// they stand before that call.
				var removeEvicted = NextState == 4 || (NextState == 5 && CurrentState == 1);

				// State transition ended

				// Wait for the management thread to finish

				WaitAndServe();

				// Clear selected evicted parts after the transition

				if (removeEvicted)
				{
					m_EvictedParts.Clear();
				}

				// The loop continues when the state transition is over
			} while (!IsStopping);
			// The loop ends after the engine stop

			MessagingTraces.Engine.StopLogicalOperation();

			MessagingEngineTrace.LogInformation(Id, "exited the engine");
		}

		/// <summary>
		/// A background delegate keeps running queued actions every 100 ms while IsTransition is
		/// true, so actions issued while CheckState runs are still started. After CheckState
		/// returns, IsTransition is cleared. The delegate then waits for all tracked results, and
		/// this method blocks until it finishes.
		/// </summary>
		private void WaitAndServe()
		{
			var task = new Action(() =>
			{
				while (IsTransition)
				{
					RunActions();
					System.Threading.Thread.Sleep(100);
				}

				while (m_Results.Count > 0)
				{
					// WaitHandle.WaitAll accepts at most 64 handles, so waiting goes in batches of
					// 64 until no result is incomplete; then the list is cleared.
					var handles = (from x in m_Results where !x.IsCompleted select x.AsyncWaitHandle).Take(64).ToArray();

					if (handles.Length != 0)
					{
						WaitHandle.WaitAll(handles);
					}
					else
					{
						m_Results.Clear();
					}
                }

			});

			var res = task.BeginInvoke(null, null);

			ParentEngine.EngineState.CheckState();
			IsTransition = false;

			res.AsyncWaitHandle.WaitOne();
			task.EndInvoke(res);
			res.AsyncWaitHandle.Close();
		}

		private void RunCycle()
		{
			try
			{
				NowTime = DateTime.UtcNow;

				if (m_NextIssueTime > m_NowTime)
				{
					// Run actions as often as possible

					RunActions();

					// Idle here until next issue time

					System.Threading.Thread.Sleep(100);

					return;
				}

				// Evaluation starts only after every previously started action has completed.
				while (m_Results.Count > 0)
				{
					MessagingEngineTrace.LogEvent(TraceEventType.Verbose, Id, "Waiting on pending actions {0}", m_Results.Count);

					var handles = (from x in m_Results where !x.IsCompleted select x.AsyncWaitHandle).Take(64).ToArray();

					if (handles.Length != 0)
					{
						WaitHandle.WaitAll(handles);
					}
					else
					{
						m_Results.Clear();
					}
				}

				// Determine maximum wave for this cycle

				int maxWave = 0;

				// Example: parts reporting 0, 2 and 1 give maxWave 2, so waves 0, 1 and 2 run, and
				// the part reporting 0 acts only in wave 0.
				foreach (var ep in Parts)
				{
					if (!m_EvictedParts.Contains(ep))
					{
						maxWave = Math.Max(maxWave, ep.GetActionMaxWave());
					}
				}

				// Remove previously marked parts and evicted parts

				foreach (var part in m_ToBeRemovedParts)
				{
					m_Parts.Remove(part.Id);

					if (m_EvictedParts.Contains(part))
					{
						m_EvictedParts.Remove(part);
					}
				}
				m_ToBeRemovedParts.Clear();

				// Run maxWave + 1 versions (pulses) of partition's actions

				for (int wave = 0; wave <= maxWave; wave++)
				{
					m_EvaluationCycle++;

					// Repeats while m_PartsDirty is set, so a part added during the pass causes a
					// re-sort; parts that already ran in this wave are skipped through EvalStep.
					do
					{
						// Sort parts from the bottom up in order of dependency

						SortParts();

						foreach (var ep in m_SortedParts)
						{
							if (ep.EvalStep != m_EvaluationCycle && !m_EvictedParts.Contains(ep))
							{
								try
								{
									if (ep.GetActionMaxWave() >= wave)
									{
										ep.Action(wave);
									}
								}
								catch (Exception e)
								{
									MessagingEngineTrace.LogError(Id,
										String.Format("{0}source: {1:F}{0}dependson: {2}{0}wave: {3}{0}exception:{4}{0}",
										Environment.NewLine,
										ep,
										String.Join(", ", ep.DependsOn.ToArray()),
										wave,
										e.ToString()));

									// A throwing part is logged with its dependencies and wave and
									// then evicted, so later waves and cycles skip it.
									m_EvictedParts.Add(ep);
								}
							}
						}
					} while (m_PartsDirty);
				}

				// Determine the next issue time

				var next = System.TimeSpan.FromDays(1);
				var nextTicks = next.Ticks;

				foreach (var ep in Parts)
				{
					nextTicks = Math.Min(nextTicks, ep.NextIssueTime.Ticks);
				}

				// Align issue time to now

				next = System.TimeSpan.FromTicks(nextTicks);
				m_NextIssueTime = NowTime + next;

				// Idle here

				System.Threading.Thread.Sleep(100);
			}
			catch (ApplicationException e)
			{
				MessagingEngineTrace.LogError(Id, "an exception occured during evaluation", e);
			}
			catch (Exception e)
			{
				MessagingEngineTrace.LogError(Id, "an exception occured during evaluation", e);

				var orchestator = ParentEngine.GetPartByName<EngineOrchestrator>("orchestrator");
				orchestator.RequestsStop();
			}
		}

		/// <summary>
		/// Takes only the count present on entry, so actions queued meanwhile wait for the next
		/// call. Each action starts through BeginInvoke, and its callback logs any exception from
		/// EndInvoke.
		/// </summary>
		private void RunActions()
		{
			int c = m_Actions.Count;

			if (c == 0)
			{
				return;
			}

			for (int i = 0; i < c; ++i)
			{
				var act = m_Actions[0];

				m_Actions.RemoveAt(0);

				var result = act.Act.BeginInvoke(this, act.Param,
					(x) =>
					{
						try
						{
							act.Act.EndInvoke(x);
						}
						catch (Exception e)
						{
							MessagingEngineTrace.LogError(Id, "an exception occured during action", e);
						}
					}, null);

				act.Result = result;

				m_Results.Add(result);
			}

		}

		/// <summary>
		/// A depth-first walk from every part puts dependencies before dependents: if A depends on
		/// B, B enters the result first. Parts marked for removal are left out.
		/// </summary>
		private void SortParts()
		{
			if (!m_PartsDirty)
			{
				return;
			}

			var visited = new MySortedEval();
			var result = new MySortedEval();

			foreach (var x in m_Parts)
			{
				Populate(result, visited, x.Value, null);
			}

			m_SortedParts = result;
			m_PartsDirty = false;
		}

		/// <summary>
		/// A marked part reached as another part's dependency is taken back off the removal queue,
		/// so it stays in m_Parts while something depends on it, though it is still left out of the
		/// sorted result.
		/// </summary>
		private void Populate(MySortedEval result, MySortedEval visited, EvaluationPart part, EvaluationPart parent)
		{
			if (visited.Contains(part))
			{
				// remove those marked for removal that appeared as children in another dependency
				
				if (part.MarkedForRemoval && parent != null)
				{
					m_ToBeRemovedParts.Remove(part);
				}

				return;
			}

			visited.Add(part);

			if (!part.MarkedForRemoval)
			{
				foreach (var d in part.DependsOn)
				{
					Populate(result, visited, GetPartByName<EvaluationPart>(d), part);
				}

				result.Add(part);
			}
			else if (parent == null)
			{
				if (!m_ToBeRemovedParts.Contains(part))
				{
					m_ToBeRemovedParts.Add(part);
				}
			}
			else
			{
				m_ToBeRemovedParts.Remove(part);
			}
		}
	}
}
