/*
 * Loads a solution XML file, runs detection for every imported validator task, fixes the tasks
 * that reported issues, and saves the document back to the same path. Tasks come from composition
 * in the constructor. Tasks that carry metadata are grouped by Id and ordered through a dependency
 * graph, and other imported tasks not already in that list are appended after them.
 * TryLoadSolution, DetectIssues and FixIssues share the loaded document and filename, so they are
 * called in that order, with ReleaseSolutionDocument dropping the document afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	public sealed class SolutionValidator
	{
		private static readonly SolutionValidator m_Current = new SolutionValidator();
		public static SolutionValidator Current
		{
			get
			{
				return m_Current;
			}
		}

		/// <summary>
		/// This import takes tasks without requiring metadata; it supplies the extra tasks that are
		/// appended after the ordered list.
		/// </summary>
		[ImportMany]
		private Lazy<SolutionValidatorTask>[] m_ImportedSolutionValidatorTasks_Error;
		[ImportMany]
		private Lazy<SolutionValidatorTask, ISolutionValidatorMetadata>[] m_ImportedSolutionValidatorTasks;

		private IEnumerable<SolutionValidatorTask> m_SolutionValidatorTasks;
		private XDocument m_SolutionDocument;
		private string m_Filename;

		private SolutionValidator()
		{
			GlobalContext.Container.ComposeParts(this);
		}

		public IEnumerable<SolutionValidatorTask> SolutionValidatorTasks
		{
			get
			{
				if (m_SolutionValidatorTasks == null)
				{
					// Exports that share an Id merge into one wrapper, which unions their
					// dependencies and keeps all of their tasks.
					var validatorGroups = m_ImportedSolutionValidatorTasks.GroupBy((t) => t.Metadata.Id)
						.ToDictionary(group => group.Key, group => new ValidatorWrapper(group));
					ValidatorWrapper root = ValidatorWrapper.CreateEmpty();
					DependencyGraph<ValidatorWrapper> validatorGraph = new DependencyGraph<ValidatorWrapper>();
					foreach (var themeGroup in validatorGroups)
					{
						bool hasParent = false;
						// A dependency naming an Id that no import has is ignored. A group with no
						// resolvable dependency hangs off root, so with A, B depending on A, and C
						// depending on missing X, the edges are root→A, A→B and root→C.
						foreach (var dep in themeGroup.Value.Dependencies)
						{
							ValidatorWrapper validatorWrapper;
							if (validatorGroups.TryGetValue(dep, out validatorWrapper))
							{
								validatorGraph.AddEdge(validatorWrapper, themeGroup.Value);
								hasParent = true;
							}
						}
						if (!hasParent)
							validatorGraph.AddEdge(root, themeGroup.Value);
					}
					// Root is filtered out because its Tasks array is null, and SelectMany would
					// fail on it.
					IEnumerable<SolutionValidatorTask> tasks = validatorGraph.GetOrdering(root).Where(v => v != root).SelectMany(wrapper => wrapper.Tasks).ToArray();

					if (m_ImportedSolutionValidatorTasks_Error.Length > 0)
					{
						var tasksFromExtensions = m_ImportedSolutionValidatorTasks_Error.Select(t => t.Value).Except(tasks).ToArray();
						if (tasksFromExtensions.Length > 0)
						{
							tasks = tasks.Concat(tasksFromExtensions).ToArray();
						}
					}

					// The list is published only if no other thread has already set it, so every
					// caller sees the same ordering.
					tasks = Interlocked.CompareExchange(ref m_SolutionValidatorTasks, tasks, null) ?? tasks;
				}
				return m_SolutionValidatorTasks;
			}
		}

		/// <summary>
		/// Each task resets its flag on detection, so this list reflects the most recent
		/// DetectIssues run.
		/// </summary>
		public IEnumerable<SolutionValidatorTask> DetectedIssues
		{
			get
			{
				return SolutionValidatorTasks.Where(svt => svt.IssueDetected).ToArray();
			}
		}

		/// <summary>
		/// The filename is stored even when loading fails, and the load exception is handed back
		/// instead of being thrown.
		/// </summary>
		internal bool TryLoadSolution(string filename, out Exception exception)
		{
			m_Filename = filename;
			try
			{
				m_SolutionDocument = XDocument.Load(filename);
				exception = null;
				return true;
			}
			catch (Exception ex)
			{
				exception = ex;
				return false;
			}
		}

		internal void DetectIssues()
		{
			foreach (SolutionValidatorTask svt in SolutionValidatorTasks)
			{
				svt.DetectIssue(m_SolutionDocument, m_Filename);
			}
		}

		/// <summary>
		/// Fixes only change the in-memory document, and nothing reaches disk until the save below.
		/// </summary>
		internal void FixIssues()
		{
			foreach (SolutionValidatorTask svt in SolutionValidatorTasks)
			{
				if (svt.IssueDetected)
				{
					svt.FixIssue(m_SolutionDocument, m_Filename);
				}
			}
			// Save the solution
			FileAccessLock.PerformActionSafe(new System.IO.FileInfo(m_Filename), (fs) => 
			{
				if (fs != null)
				{
					m_SolutionDocument.Save(fs);
				}
			}, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable);
		}

		/// <summary>
		/// After this call, DetectIssues and FixIssues have no document until TryLoadSolution runs
		/// again.
		/// </summary>
		internal void ReleaseSolutionDocument()
		{
			m_SolutionDocument = null;
		}

		/// <summary>
		/// Holds one Id group's tasks and the distinct Ids it depends on, and serves as a node in
		/// the dependency graph.
		/// </summary>
		private class ValidatorWrapper
		{
			private readonly string[] m_Dependencies;
			private readonly SolutionValidatorTask[] m_Tasks;

			public ValidatorWrapper(IEnumerable<Lazy<SolutionValidatorTask, ISolutionValidatorMetadata>> group)
			{
				m_Dependencies = group.SelectMany((l) => l.Metadata.DependsOn).Distinct().ToArray();
				m_Tasks = group.Select((l) => l.Value).ToArray();
			}

			/// <summary>
			/// This is used only for the root node, whose Tasks and Dependencies are null.
			/// </summary>
			private ValidatorWrapper() { }

			public static ValidatorWrapper CreateEmpty()
			{
				return new ValidatorWrapper();
			}

			public IEnumerable<SolutionValidatorTask> Tasks
			{
				get
				{
					return m_Tasks;
				}
			}

			public IEnumerable<string> Dependencies
			{
				get
				{
					return m_Dependencies;
				}
			}
		}

		/// <summary>
		/// Id groups tasks, and each Id in DependsOn gets an edge from that group to this one when
		/// the graph is built.
		/// </summary>
		public interface ISolutionValidatorMetadata
		{
			string Id { get; }

			string[] DependsOn { get; }
		}
	}
}
