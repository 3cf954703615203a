/*
 * Keeps priority stamps current for the runtime info of variables the user is watching while
 * debugging. GUI events feed into SchedulePriorityUpdate: an active flag turning on, a debug scope
 * change, an editing mode change, a view collection reset, or a new code editor.
 * SchedulePriorityUpdate arms a 500 ms UI timer with three retries. Each tick runs
 * PrioritizePending, which throttles to one pass per second and does nothing in default mode. A
 * pass stamps the owner of every VariableRuntimeInfo gathered from the registered tool views and
 * the active code-unit editors with a time rounded down to a five-second bucket.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Dialogs.ResultWrappers;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Drawing;
using RALROVO.Core.Extensions;
using RALROVO.Core.IO;
using RALROVO.Core.NetExtensions;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.COEs;
using RALROVO.SharkPLC.Compiler.COEs.Eni;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Configuration.Device;
using RALROVO.SharkPLC.Configuration.EthernetIp;
using RALROVO.SharkPLC.Configuration.Profibus;
using RALROVO.SharkPLC.Configuration.Profinet;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Eni;
using RALROVO.SharkPLC.ExecutableImage.Interface.Bmp;
using RALROVO.SharkPLC.ExecutableImage.Interface.LocalIo;
using RALROVO.SharkPLC.ExecutableImage.Interface.UdpNetwork;
using RALROVO.SharkPLC.IDE.Contracts;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Completion;
using RALROVO.SharkPLC.IDE.Definitions.Controller;
using RALROVO.SharkPLC.IDE.Definitions.ControllerModel;
using RALROVO.SharkPLC.IDE.Definitions.Dialogs;
using RALROVO.SharkPLC.IDE.Definitions.Documents;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Notification;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RuntimeImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Attributes;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.Core.Collections;
using RALROVO.Core.Diagnostics;
using RALROVO.Core.NetReflection;
using RALROVO.SharkPLC.IDE.Definitions.Contracts;
using RALROVO.SharkPLC.IDE.Definitions.Persistence;
using RALROVO.SharkPLC.IDE.Dialogs.Expressions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class BaseEventHandlers
	{
		/// <summary>
		/// Disposable built from every tool view's collection-changed subscription, set once by the
		/// application-initialized handler.
		/// </summary>
		private static IDisposable m_StaticSubscriptions;

		/// <summary>
		/// Time of the last successful pass. It starts as DateTime's default value, so the first
		/// pass is never throttled.
		/// </summary>
		private static DateTime m_LastInvocation;

		/// <summary>
		/// Tries left before the timer gives up. SchedulePriorityUpdate resets it to 3, and each
		/// failed pass decrements it.
		/// </summary>
		private static int m_RetryCount;

		/// <summary>
		/// Tool views whose active items get stamped. It is filled once when the application is
		/// initialized.
		/// </summary>
		private static List<IActivableItems<IPriorityDebugItem>> m_VariableModelViews = new List<IActivableItems<IPriorityDebugItem>>();

		/// <summary>
		/// Snapshot of controller references. It is empty until a non-default editing mode is
		/// entered, so until then views contribute no runtime info.
		/// </summary>
		private static IEnumerable<ItemReference> m_Controllers = Array.Empty<ItemReference>();

		/// <summary>
		/// Created on the first schedule request. It keeps ticking every 500 ms until a pass
		/// succeeds or the retries run out.
		/// </summary>
		private static readonly Lazy<DispatcherTimer> m_Timer = new Lazy<DispatcherTimer>(
			() =>
			{
				var result = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
				result.Tick += (s, args) =>
				{
					// Ensure we are processing on the ui thread
					if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
					{
						PrioritizePending();
					}
					else
					{
						// When the tick arrives off the dispatcher thread, the work is posted
						// synchronously to the UI context.
						GlobalContext.UIContext.Send(_ => PrioritizePending(), null);
					}
				};
				return result;
			});

		private static void SchedulePriorityUpdate()
		{
			// A fresh request always gets three tries again, even if earlier tries were used up.
			Interlocked.Exchange(ref m_RetryCount, 3);
			m_Timer.Value.Start();
		}

		private static void PrioritizePending()
		{
			// to reduce calling frequency
			if (DateTime.UtcNow - m_LastInvocation < TimeSpan.FromSeconds(1))
			{
				// A throttled tick costs no retry and leaves the timer running, so the pass
				// happens on a later tick.
				return;
			}

			// skip in default mode
			if (EditingModes.Default.IsCurrent())
			{
				return;
			}

			var now = DateTime.UtcNow;
			// Only whole seconds are rounded, and fractions are kept. For example, at 12:00:37.4
			// the expression 37 - (37/5)*5 gives 2, so the bucket is 12:00:35.4.
			var timeBucket = now.Add(-TimeSpan.FromSeconds(now.Second - (now.Second / 5) * 5)); // round down to 5 seconds time bucket
			// On success the time is recorded and the timer stops. On failure the timer stops only
			// once the retry count reaches zero.
			if (PrioritizePendingImpl(timeBucket))
			{
				m_LastInvocation = now;
				m_Timer.Value.Stop();
			}
			else
			{
				if (Interlocked.Decrement(ref m_RetryCount) <= 0)
				{
					m_Timer.Value.Stop();
				}
			}
		}

		private static bool PrioritizePendingImpl(DateTime timeBucket)
		{
			// An InvalidOperationException during gathering, such as a collection changing
			// mid-enumeration, makes the pass fail so the timer can retry.
			try
			{
				var editorDocuments = GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>()
					.Where(editor => editor.ViewModel.GetIsActive() && editor.Document is ICodeUnitDocument)
					.Select(editor => (ICodeUnitDocument)editor.Document).ToList();

				// Views and documents are merged as object so the dispatching GetVrtis overload
				// picks the right gatherer. Null runtime infos are skipped.
				foreach (var vri in m_VariableModelViews.Concat<object>(editorDocuments).SelectMany(s => GetVrtis(s), (s, ss) => ss))
				{
					if (vri != null)
						UpdatePriorityInfo(vri, timeBucket);
				}

				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		private static IEnumerable<VariableRuntimeInfo> GetVrtis(object set)
		{
			if (set is IActivableItems<IPriorityDebugItem> priorityDebugItems)
				return GetVrtis(priorityDebugItems);

			if (set is ICodeUnitDocument codeUnitDocument)
				return GetVrtis(codeUnitDocument);

			// Objects that are neither a view nor a code-unit document contribute nothing.
			return Array.Empty<VariableRuntimeInfo>();
		}

		private static IEnumerable<VariableRuntimeInfo> GetVrtis(IActivableItems<IPriorityDebugItem> set)
		{
			// Runs lazily and yields one runtime info for each controller and each active item
			// that has a variable model. With no controllers it yields nothing.
			foreach (var controller in m_Controllers)
			{
				foreach (var item in set.ActivableItems)
				{
					if (item != null && item.IsActive && item.VariableModel != null)
					{
						yield return RuntimeInfoManager.Current.Get(controller.Element, item.VariableModel);
					}
				}
			}
		}

		private static IEnumerable<VariableRuntimeInfo> GetVrtis(ICodeUnitDocument codeUnitDocument)
		{
			// The cached CurrentVrtis value wins whenever it is non-null, even if empty. The
			// computed set is used only when no cache value is present.
			return GetVrtisFromCurrent(codeUnitDocument) ?? GetVrtisFromCodeUnitDocument(codeUnitDocument);
		}

		private static IEnumerable<VariableRuntimeInfo> GetVrtisFromCurrent(ICodeUnitDocument codeUnitDocument)
		{
			return WatchingProperties.CurrentVrtis.Get(codeUnitDocument);
		}

		private static IEnumerable<VariableRuntimeInfo> GetVrtisFromCodeUnitDocument(ICodeUnitDocument codeUnitDocument)
		{
			// Documents without a parent yield nothing.
			if (codeUnitDocument.Parent == null) yield break;
			var scope = codeUnitDocument.GetDebugScope();
			var cu = codeUnitDocument.Parent.Get(CompilationProperties.CompilationUnitProperty);
			if (scope.GetIsValid() && cu != null)
			{
				// current scope or whole unit (global vars)
				if (scope.Scope != null)
				{
					// When a concrete scope is selected, only that scope's runtime info is
					// stamped.
					yield return RuntimeInfoManager.Current.Get(scope.Controller, scope.Scope);
				}
				else
				{
					// With no scope, the variables of every Program in the library's default
					// namespace are used. Variables without a module origin or a variable detail
					// are skipped.
					foreach (var decl in cu.Library.DefaultNamespace
						.GetDeclarations().OfType<Program>().SelectMany(p => p.Children.OfType<Variable>()))
					{
						if (TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(((LibraryElement) decl).GetModuleName(),
							out var item))
						{
							var detail = VariableManager.Current.Get(item, decl.FullNameIdentifier.CanonicalForm);
							if (detail != null)
								yield return RuntimeInfoManager.Current.Get(scope.Controller, detail);
						}
					}
				}

				// External variables
				foreach (var extVar in DependencyAnalysis.GetDependencies(cu.AstRoot).OfType<Variable>()
					.Where(v => v.VarKind == Variable.Kind.External))
				{
					// External variables the compilation unit depends on are added in both
					// branches above, resolved the same way.
					if (TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(((LibraryElement) extVar).GetModuleName(),
						out var item))
					{
						var detail = VariableManager.Current.Get(item, extVar.FullNameIdentifier.CanonicalForm);
						if (detail != null)
							yield return RuntimeInfoManager.Current.Get(scope.Controller, detail);
					}
				}
			}
		}

		private static void UpdatePriorityInfo(VariableRuntimeInfo vri, DateTime dt)
		{
			// The stamp is set on the owner, so all runtime infos sharing an owner share one
			// stamp.
			vri.Owner.PriorityStamp = dt;
		}

		#region GUI

		private static readonly PropertyChangedEventHandler m_ActiveChanged = (sender, args) =>
			{
				// skip in default mode
				if (EditingModes.Default.IsCurrent())
				{
					return;
				}

				if (args.PropertyName == nameof(IActivable.IsActive))
				{
					// Only activation schedules an update. Deactivation does not.
					if (((IActivable) sender).IsActive)
					{
						SchedulePriorityUpdate();
					}
				}
			};

		private static readonly PropertyChangedEventHandler m_ScopeChanged = (sender, args) =>
			{
				// skip in default mode
				if (EditingModes.Default.IsCurrent())
				{
					return;
				}

				// Only a change of the debug scope property schedules an update.
				if (args.PropertyName == WatchingProperties.DebugScopeProperty.Name)
				{
					SchedulePriorityUpdate();
				}
			};

		[EventSubscription]
		private static IDisposable m_EditingModeChangedEventSubscription = ApplicationEvents.EditingModeChangedEvent
			.Subscribe(modeChange =>
				{
					// skip in default mode
					if (EditingModes.Default.IsCurrent())
					{
						return;
					}

					// The controller snapshot is refreshed only when the new mode is not default.
					// Entering default mode leaves the old snapshot in place.
					m_Controllers = GlobalContext.LookupManager.GlobalLookup["controllers"]
						.OfType<Item>()
						.Select(c => c.GetRef())
						.ToArray();

					SchedulePriorityUpdate();
				});

		[EventSubscription]
		private static IDisposable m_ApplicationInitializedEventSubscription = ApplicationEvents
			.ApplicationInitializedEvent
			.Subscribe(a =>
				{
					// Each view's ActivableItems must implement INotifyCollectionChanged, or the
					// cast below throws.
					var views = GlobalContext.Container.GetExportedValues<IToolView>()
						.OfType<IActivableItems<IPriorityDebugItem>>().ToArray();
					m_VariableModelViews.AddRange(views);

					m_StaticSubscriptions = views.Select(v => ((INotifyCollectionChanged)v.ActivableItems).AddCollectionChangedHandler(
						(s, args) =>
						{
							// Only Reset notifications carrying ResetAddedItems are handled. Other
							// collection actions are ignored.
							if (args is NotifyCollectionChangedEventArgsEx args2 &&
									args2.Action == NotifyCollectionChangedAction.Reset &&
									args2.ResetAddedItems != null)
							{
								foreach (var item in args2.ResetAddedItems.OfType<IActivable>().Cast<INotifyPropertyChanged>())
								{
									// Removing before adding leaves exactly one handler on an item
									// that reappears in a later reset.
									item.PropertyChanged -= m_ActiveChanged;
									item.PropertyChanged += m_ActiveChanged;
								}
								// call only in debug mode -> changes in the set will be resolved after invoking of EditorLookupAction, do not call it in the default mode
								if (EditingModes.RemoteDebug.IsCurrent())
								{
									// Only remote debug mode schedules here. Other non-default
									// modes rely on the editor lookup action.
									SchedulePriorityUpdate();
								}
							}
						})).ToDisposable();
				});

		[LookupAction("editor")]
		private static LookupAction<Editor> m_EditorLookupAction = (x, args) =>
		{
			// Handlers are attached even in default mode, so they take effect once a debug mode
			// becomes current.
			if (args.NewItems != null)
			{
				foreach (var editor in args.NewItems.OfType<Editor>().Where(e => e.Document is ICodeUnitDocument))
				{
					if (editor.Document is INotifyPropertyChanged p)
					{
						p.PropertyChanged += m_ScopeChanged;
					}

					if (editor.ViewModel is INotifyPropertyChanged p2)
					{
						p2.PropertyChanged += m_ActiveChanged;
					}
				}

				// skip in default mode
				if (EditingModes.Default.IsCurrent())
				{
					return;
				}

				SchedulePriorityUpdate();
			}
		};

		#endregion
	}
}
