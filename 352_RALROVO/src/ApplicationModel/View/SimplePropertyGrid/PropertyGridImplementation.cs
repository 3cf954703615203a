/*
 * Adapts property-grid views and the infrastructure around them. A proxy view wrapper points a
 * grid row at an object resolved from the edited item, or at each member of a CompoundTarget, and
 * rewrites its rules to fan out over those objects. A filter value keeps a working copy that is
 * committed either directly or on demand. Command models add optional before and after hooks, and
 * InContextCallback runs a callback inside captured activity contexts using pooled state objects.
 * A comparer ranks strings by prefix, an analyzer logs XAML resource keys and their uses, a
 * singleton weakly maps objects to document contexts, and undo items write property values back
 * through a PropertyKey.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
	/// <summary>
	/// Wraps another SimplePropertyView so it shows a property of an object derived from the
	/// wrapped item. m_ResolveTarget maps each edited object to that object. m_SetterWrapping, when
	/// given, returns a disposable scope for the current WrappedItem, and every write runs inside
	/// that scope.
	/// </summary>
	public class ProxyPropertyWrappingViewWrapper<T> : SimplePropertyViewWrapper<T>
	{
		private Func<object, object> m_ResolveTarget;
		private Func<object, IDisposable> m_SetterWrapping;

		public override string ViewName => "proxy";

		public ProxyPropertyWrappingViewWrapper(SimplePropertyView<T> view, Func<object, object> resolveTarget, Func<object, IDisposable> setterWrapping) : base(view)
		{
			m_ResolveTarget = resolveTarget;
			m_SetterWrapping = setterWrapping;
		}

		/// <summary>
		/// Resolves the target before refresh. A CompoundTarget (several edited objects) is
		/// translated member by member into a new CompoundTarget whose ParentTarget is the
		/// original. TryGetTargets and the getter use that link to recognise compounds built here.
		/// For example, items A and B become Targets [resolve(A), resolve(B)].
		/// </summary>
		protected override void AfterTargetSetBeforeRefresh()
		{
			object resolvedTarget = null;
			var wrappedItem = WrappedItem;
			if (wrappedItem is CompoundTarget compoundTarget)
			{
				var translatedTargets = new object[compoundTarget.Targets.Length];
				for (int i = 0; i < compoundTarget.Targets.Length; i++)
				{
					translatedTargets[i] = m_ResolveTarget(compoundTarget.Targets[i]);
				}

				resolvedTarget = new CompoundTarget
				{
					ParentTarget = compoundTarget,
					Targets = translatedTargets,
					ParentProperty = BaseProperties.SelfProperty
				};
			}
			else
			{
				resolvedTarget = m_ResolveTarget(wrappedItem);
			}

			// The change subscription is only set up when there is something to show; a null
			// result is still passed to the inner view.
			if (resolvedTarget != null)
			{
				EnsurePropertyChangeAdapter();
			}

			WrappedView.SetTarget(resolvedTarget, Property);
		}

		private IDisposable m_PropertyChangedAdapter;
		/// <summary>
		/// Subscribes once to the application-wide property change event and keeps the handle so
		/// ResetRulesAndTarget can release it. The matchPredicate filters on this row's base
		/// property before dispatch. The handler also requires the changed object to be one of the
		/// inner view's compound targets, so only edits to the resolved objects refresh this row on
		/// the UI thread.
		/// </summary>
		private void EnsurePropertyChangeAdapter()
		{
			if (m_PropertyChangedAdapter == null)
			{
				m_PropertyChangedAdapter = ApplicationEvents.PropertyChangedEvent.Subscribe((t) =>
				{
					var thisWrappedView = WrappedView;
					if (thisWrappedView != null)
					{
						if (thisWrappedView.WrappedItem is CompoundTarget compoundTarget)
						{
							if ((thisWrappedView.Property?.BaseProperty == t.Property.BaseProperty) &&
							    compoundTarget.Targets.Contains(t.Target))
							{
								RefreshValue();
							}
						}
					}
				}, ThreadOption.UIThread, matchPredicate: (t) => ((t.Property.BaseProperty == (Property?.BaseProperty))) );
			}
		}

		/// <summary>
		/// Disposing the subscription pairs with EnsurePropertyChangeAdapter: a reset wrapper stops
		/// reacting, and the next target it gets subscribes afresh.
		/// </summary>
		public override void ResetRulesAndTarget()
		{
			base.ResetRulesAndTarget();
			
			if (m_PropertyChangedAdapter != null)
			{
				m_PropertyChangedAdapter.Dispose();
				m_PropertyChangedAdapter = null;
			}
		}

		/// <summary>
		/// Builds the rules the inner view runs with. Each rule that takes a target is replaced by
		/// a version that, for a CompoundTarget, applies the original rule to every translated
		/// target and combines the results. For any other object it calls the original rule
		/// directly. Rules that were null stay null.
		/// </summary>
		protected internal override SimplePropertyGridRules<T> ModifyRulesInternal(SimplePropertyGridRules<T> rules)
		{
			// The caller's setter is wrapped in the setter scope before the rules are handed to
			// the base implementation.
			if (m_SetterWrapping != null)
			{
				var setter = rules.Setter;
				if (setter != null)
				{
					rules.Setter = (t, value) =>
					{
						using (CreateWrappingOrDefault())
						{
							setter(t, value);
						}
					};
				}
			}

			rules = base.ModifyRulesInternal(rules);
			Action<object, T> wrappingProxySettingAction = (t, value) =>
			{
				// With no active command context, a local one is opened with an Ok command, a
				// change context named after the property and an attach context, and the writes
				// below run under them. When a context already exists, default is used and no
				// scope is added.
				using var contextScope = CommandContext.Current == null
					? CompoundDisposable.CreateLocal(
						new CommandContext(BaseCommands.Ok, false),
						new ChangeContext("changed_property" + Property.Name),
						new AttachContext())
					: default;
				// Falls back to the property definition's own Set when the modified rules carry no
				// setter.
				Action<object, T> setter = rules.Setter ?? ((PropertyDefinitionBase<T>)rules.Property).Set;
				using (CreateWrappingOrDefault())
				{
					// For a compound the value is written to each translated target in array
					// order; an exception from one target stops the remaining writes.
					if (TryGetTargets(t, out var targets))
					{
						foreach (var wrappedTarget in targets)
						{
							setter(wrappedTarget, value);
						}
					}
					else
					{
						setter(t, value);
					}
				}
			};

			Func<object, T> wrappingProxyGetter = (t) =>
			{
				// A compound whose ParentTarget is the current WrappedItem already holds resolved
				// objects, so EvaluateValueFromTargets combines the getter's results over them.
				// Any other object, including other compounds, goes to the getter unchanged.
				Func<object, T> getter = rules.Getter ?? ((PropertyDefinitionBase<T>)Property).Get;
				if (t is CompoundTarget ct && ct.ParentTarget == WrappedItem)
				{
					return ct.EvaluateValueFromTargets(getter);
				}
				return getter(t);
			};

			Func<object, bool> wrappingProxyWriteablityPredicate = null;
			Func<object, bool> wrappingProxyVisibilityPredicate = null;
			Func<object, Action, IDisposable> wrappingProxySensitivity = null;
			Func<object, T, Exception> wrappingProxyValidation = null;
			Func<object, IEnumerable<T>> wrappingProxyOptionGenerator = null;

			if (rules.OptionGenerator != null)
			{
				// For a compound, ConcatDistinct merges every target's options without duplicates;
				// for example [a,b] and [b,c] give [a,b,c]. Intersect is delegated to
				// CompoundTarget.GetIntersectOfOptions. Any other operation value falls through to
				// calling the generator with the compound itself.
				wrappingProxyOptionGenerator = (x) =>
				{
					if (TryGetTargets(x, out var targets))
					{
						switch (rules.OptionGeneratorResultsOperation)
						{
							case OptionGeneratorResultsOperation.ConcatDistinct:
								return targets
									.SelectMany((t) => rules.OptionGenerator(t))
									.Distinct()
									.ToArray();
							case OptionGeneratorResultsOperation.Intersect:
								return CompoundTarget.GetIntersectOfOptions(rules, targets);
						}
					}

					return rules.OptionGenerator(x);
				};
			}

			if (rules.WriteabilityPredicate != null)
			{
				wrappingProxyWriteablityPredicate = (x) =>
				{
					if (!TryGetTargets(x, out var targets))
					{
						return rules.WriteabilityPredicate(x);
					}

					// A compound is writable only when every target is; All returns true for an
					// empty target array.
					return targets.All(rules.WriteabilityPredicate);
				};
			}

			if (rules.Sensitivity != null)
			{
				wrappingProxySensitivity = (x, action) =>
				{
					if (TryGetTargets(x, out var targets))
					{
						// Registers the sensitivity callback on each target and merges the
						// returned handles into one disposable, so disposing it releases all of
						// them.
						return targets.Select((t) => rules.Sensitivity(t, action)).ToDisposable();
					}
					return rules.Sensitivity(x, action);
				};
			}

			if (rules.VisibilityPredicate != null)
			{
				wrappingProxyVisibilityPredicate = (x) =>
				{
					if (!TryGetTargets(x, out var targets))
					{
						return rules.VisibilityPredicate(x);
					}

					// As with writeability, a compound is visible only when all of its targets
					// are.
					return targets.All(rules.VisibilityPredicate);
				};
			}

			if (rules.Validation != null)
			{
				wrappingProxyValidation = (x, value) =>
				{
					if (TryGetTargets(x, out var targets))
					{
						// Returns the first non-null error in target order. Because Select is
						// lazy, targets after the first failing one are not validated. Null means
						// every target accepted the value.
						foreach (var candidate in targets.Select((t) => rules.Validation(t,value)))
						{
							if (candidate != null)
							{
								return candidate;
							}
						}

						return null;
					}
					return rules.Validation(x, value);
				};
			}

			// A fresh rules object is returned; View, Priority, Property and the other non-target
			// members are copied over unchanged.
			var newRules = new SimplePropertyGridRules<T>
			{
				Setter = wrappingProxySettingAction,
				Getter = wrappingProxyGetter,
				Validation = wrappingProxyValidation,
				Sensitivity = wrappingProxySensitivity,
				VisibilityPredicate = wrappingProxyVisibilityPredicate,
				WriteabilityPredicate = wrappingProxyWriteablityPredicate,
				OptionGenerator = wrappingProxyOptionGenerator,
				View = rules.View,
				SensitivityRefreshAction = rules.SensitivityRefreshAction,
				Priority = rules.Priority,
				OptionGeneratorResultsOperation = rules.OptionGeneratorResultsOperation,
				Property = rules.Property
			};

			
			
			return newRules;
		}

		/// <summary>
		/// Reports whether t is a compound and yields the objects to act on. A compound built for
		/// the current WrappedItem already holds resolved objects. Any other compound came from
		/// another wrapper level, so its members are passed through m_ResolveTarget again.
		/// </summary>
		private bool TryGetTargets(object t, out object[] targets)
		{
			if (t is CompoundTarget compoundTarget)
			{
				if (compoundTarget.ParentTarget == WrappedItem)
				{
					targets = compoundTarget.Targets;
				}
				else
				{
					// Well, in case we are deepening things with inner wrapper(s), we need to translate things again.
					targets = new object[compoundTarget.Targets.Length];
					for (int i = 0; i < compoundTarget.Targets.Length; i++)
					{
						targets[i] = m_ResolveTarget(compoundTarget.Targets[i]);
					}
				}
				return true;
			}

			targets = null;
			return false;
		}

		/// <summary>
		/// Always yields a disposable, so a using block works whether or not a wrapping was
		/// supplied or it returned null.
		/// </summary>
		private IDisposable CreateWrappingOrDefault()
		{
			return m_SetterWrapping?.Invoke(WrappedItem) ?? DefaultDisposable.Instance;
		} 
	}

#region ResetPropertyView 
	/// <summary>
	/// Factory that lets the generic ResetPropertyViewWrapper be created with T inferred from the
	/// view.
	/// </summary>
	public static class ResetPropertyViewWrapper
	{
		public static ResetPropertyViewWrapper<T> CreateWithRules<T>(SimplePropertyView<T> view, Action<object, SimplePropertyGridRules<T>> resetDelegate)
		{
			return new ResetPropertyViewWrapper<T>(view, resetDelegate);
		}
	}




	#endregion

	#region PropertyViewGenerationContext

	/// <summary>
	/// Activity context holding the root view while property views are generated. Current returns
	/// the instance made current through ActivityContext, if any. DisposeCore has nothing to
	/// release.
	/// </summary>
	public class PropertyViewGenerationContext : ActivityContextBase
	{
		public static PropertyViewGenerationContext Current => ActivityContext.GetCurrent<PropertyViewGenerationContext>();

		private SimplePropertyView m_RootView;
		public override bool ExtendsLifetime => false;

		public PropertyViewGenerationContext(SimplePropertyView view)
		{
			m_RootView = view;
		}

		protected override void DisposeCore()
		{
		}
	}

#endregion
}

namespace RALROVO.ApplicationModel.View.Filtering
{
	/// <summary>
	/// Filter value edited through WorkingCopy. When IsDirect holds, every working-copy change goes
	/// straight to Value. Otherwise HasChange tracks whether the copy differs from Value until it
	/// is committed.
	/// </summary>
	public class EditableFilterValue<T> : FilterValue<T>, IFocusable
	{
		private UIValue<T> m_WorkingCopy;
		public UIValue<T> WorkingCopy
		{
			get => m_WorkingCopy;
			set => this.DoPropertyChange(ref m_WorkingCopy, nameof(WorkingCopy), value);
		}

		private bool m_HasChange;
		public bool HasChange
		{
			get => m_HasChange;
			set => this.DoPropertyChange(ref m_HasChange, nameof(HasChange), value);
		}

		private Func<bool> m_AutoCommitPredicate;

		/// <summary>
		/// Direct mode applies when no auto-commit predicate is set or when the predicate currently
		/// returns true.
		/// </summary>
		private bool IsDirect => m_AutoCommitPredicate == null || m_AutoCommitPredicate();

		private bool m_IsFocused;
		public bool IsFocused
		{
			get => m_IsFocused;
			set => this.DoPropertyChange(ref m_IsFocused, nameof(IsFocused), value);
		}

		protected override void DiscardChanges()
		{
			base.DiscardChanges();
			WorkingCopy = default;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// On focus loss with an uncommitted change, the edit is abandoned by copying the
			// committed Value back into the working copy.
			if (propertyName == nameof(IsFocused))
			{
				if (IsFocused == false)
				{
					if (HasChange == true)
					{
						WorkingCopy = Value;
					}
				}
			}

			if (propertyName == nameof(WorkingCopy))
			{
				if (IsDirect == true)
				{
					Value = WorkingCopy;
					HasChange = false;
				}
				else
				{
					// In deferred mode HasChange is true only while the copy differs from Value
					// under object.Equals, so equal boxed values count as no change.
					HasChange = !Equals(WorkingCopy, Value);
				}
			}
		}

		/// <summary>
		/// Commits the pending copy and clears the flag; CanCommitWorkingCopy allows this only
		/// while HasChange is set.
		/// </summary>
		private void CommitWorkingCopy(object parameter)
		{
			Value = WorkingCopy;
			HasChange = false;
		}

		private bool CanCommitWorkingCopy(object parameter)
		{
			return HasChange;
		}
	}
}

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Command model with an after-execute hook. A parameter that is not a T, including null, is
	/// passed to the hook as default(T).
	/// </summary>
	internal class RoutedCommandModelWithAfter<T> : RoutedCommandModel<T>
	{
		private Action<T> m_AfterExecuteHandler;

		public RoutedCommandModelWithAfter(RoutedCommand command, Action<T> executeHandler, Func<T, bool> canExecuteHandler, Action<T> afterExecuteHandler) : base(command, executeHandler, canExecuteHandler)
		{
			m_AfterExecuteHandler = afterExecuteHandler;
		}

		public override void AfterExecute(object parameter)
		{
			if (parameter is T transformedParameter)
			{
				m_AfterExecuteHandler(transformedParameter);
			}
			else
			{
				m_AfterExecuteHandler(default);
			}
		}

		

	}




	/// <summary>
	/// Adds a before-execute hook whose result BeforeExecute returns. A parameter that is not a T
	/// is passed as default(T).
	/// </summary>
	internal class RoutedCommandModelWithBefore<T> : RoutedCommandModel<T>
	{
		private Func<T, bool> m_BeforeExecute;

		public RoutedCommandModelWithBefore(RoutedCommand command, Action<T> executeHandler, Func<T, bool> canExecuteHandler, Func<T, bool> beforeExecuteHandler) : base(command, executeHandler, canExecuteHandler)
		{
			m_BeforeExecute = beforeExecuteHandler;
		}
		
		public override bool BeforeExecute(object parameter)
		{
			if (parameter is T transformedParameter)
			{
				return m_BeforeExecute(transformedParameter);
			}

			return m_BeforeExecute(default);
		}

	}

	
	
	/// <summary>
	/// Combines both hooks, each optional. With no before hook BeforeExecute returns true, and with
	/// no after hook AfterExecute does nothing.
	/// </summary>
	internal class RoutedCommandModelFull<T> : RoutedCommandModel<T>
	{
		private Func<T, bool> m_BeforeExecute;
		private Action<T> m_AfterExecute;

		internal protected RoutedCommandModelFull(RoutedCommand command, Action<T> executeHandler, Action<T> afterExecuteHandler, Func<T, bool> canExecuteHandler, Func<T, bool> beforeExecuteHandler) : base(command, executeHandler, canExecuteHandler)
		{
			m_BeforeExecute = beforeExecuteHandler;
			m_AfterExecute = afterExecuteHandler;
		}

		public override bool BeforeExecute(object parameter)
		{
			if (m_BeforeExecute == null)
				return true;

			if (parameter is T transformedParameter)
			{
				return m_BeforeExecute(transformedParameter);
			}

			return m_BeforeExecute(default);
		}


		public override void AfterExecute(object parameter)
		{
			if (m_AfterExecute != null)
			{
				if (parameter is T transformedParameter)
				{
					m_AfterExecute(transformedParameter);
				}
				else
				{
					m_AfterExecute(default);
				}
			}
		}
	}


#region InContextCallback



	/// <summary>
	/// Event subscription that exposes its invoke step through GetHandler. The base handler just
	/// calls the action with the payload, and one static delegate is shared by all instances.
	/// </summary>
	internal class EventSubscriptionEx<TPayload> : Microsoft.Practices.Composite.Events.EventSubscription<TPayload>
	{
		public EventSubscriptionEx(Microsoft.Practices.Composite.Events.IDelegateReference actionReference, Microsoft.Practices.Composite.Events.IDelegateReference filterReference) : base(actionReference, filterReference)
		{
		}

		static void Handler(Action<TPayload> action, TPayload argument)
		{
			action(argument);
		}

		static readonly Action<Action<TPayload>, TPayload> m_Handler = Handler;

		internal virtual Action<Action<TPayload>, TPayload> GetHandler()	=> m_Handler;
	}

	/// <summary>
	/// Carries a callback, its argument and the activity contexts to restore, passed as an object
	/// so InvokeCallback can take it as untyped state. Instances come from a pool sized 128 and
	/// return to it after each invocation.
	/// </summary>
	public class InContextCallback<TPayload>
	{
		private static ThrowawayObjectPool<InContextCallback<TPayload>> m_PayloadPool = new ThrowawayObjectPool<InContextCallback<TPayload>>(128, () => new InContextCallback<TPayload>());

		public ActivityContextBase[] Contexts;
		public Action<TPayload> Action;
		public TPayload Argument;

		/// <summary>
		/// Makes the captured contexts current and runs the action. Then, even on exception, it
		/// disposes those contexts and the swap handle. Fields are cleared before the state goes
		/// back to the pool, so one state supports a single invocation.
		/// </summary>
		public static void InvokeCallback(object argument)
		{
			var state = (InContextCallback<TPayload>)argument;
			
			IDisposable contextSwapResult = null;
			try
			{
				contextSwapResult = ActivityContext.MakeCurrent(state.Contexts);
				state.Action(state.Argument);
			}
			finally
			{
				state.Contexts.DisposeContent();

				if (contextSwapResult != null)
				{
					contextSwapResult.Dispose();
				}

				// reset state

				state.Action = null;
				state.Argument = default;
				state.Contexts = null;
				m_PayloadPool.Return(state);
			}
		}

		public static InContextCallback<TPayload> CreateState(Action<TPayload> callback, TPayload argument, ActivityContextBase[] contexts)
		{
			var result = m_PayloadPool.Get();
			result.Action = callback;
			result.Argument = argument;
			result.Contexts = contexts;
			return result;
		}
	}

	/// <summary>
	/// Orders strings so that those starting, case-insensitively, with an earlier listed prefix
	/// come first, then those with later prefixes, then the rest. Ties sort case-insensitively
	/// under the invariant culture.
	/// </summary>
	internal class PriorityComparer : IComparer<string>
	{
		string[] m_Priority;

		public PriorityComparer(params string[] priority)
		{
			m_Priority = priority;
		}

		int GetPriority(string s)
		{
			for (int i = 0; i < m_Priority.Length; i++)
			{
				if (s.IndexOf(m_Priority[i], StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Earlier prefixes score higher: with three prefixes, a match on the first
					// scores 103 and a match on the last 101. No match scores 0.
					return 100 + (m_Priority.Length - i);
				}
			}
			return 0;
		}

		public int Compare(string x, string y)
		{

			var t = GetPriority(x);
			var t2 = GetPriority(y);
			if (t == t2)
			{
				return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
			}
			// The higher score sorts first. For example, x scoring 103 against y scoring 0 returns
			// -103, placing x before y.
			return t2 - t;

		}
	}
	#endregion

	#region ReferenceAnalyzer
	/// <summary>
	/// Collects resource keys and StaticResource uses from XAML files into a text log. Keys are
	/// recorded as lines are read, so a use is logged as undefined when its key has not yet
	/// appeared earlier in this file or in a file validated before it.
	/// </summary>
	public class ResourcesLoadingAnalyzer
	{
		private static readonly string m_SolutionPath = "d:\\EC Development\\IDE2";
		System.Text.RegularExpressions.Regex m_ResourceKeyRegex = new System.Text.RegularExpressions.Regex("(?:x\\:Key=\")([^\"]+)(?:\")", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		System.Text.RegularExpressions.Regex m_StaticResourceRegex = new System.Text.RegularExpressions.Regex("(?:{StaticResource)(([^}])+)(?:})", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		Dictionary<string, string> m_AssemblyNameFixDictionary = new Dictionary<string, string>()
		{
			{ "CaldelioIDE", "RALROVO.SharkPLC.IDE.Shell" }
		};

		HashSet<string> m_ResourceKeys = new HashSet<string>();

		StringBuilder m_LogStringBuilder = new StringBuilder();

		public ResourcesLoadingAnalyzer()
		{

		}

		public void ValidateResource(Uri uri)
		{
			string assemblyName = uri.LocalPath.Substring(1, uri.LocalPath.IndexOf(',') - 1);
			if(m_AssemblyNameFixDictionary.ContainsKey(assemblyName))
			{
				assemblyName = m_AssemblyNameFixDictionary[assemblyName];
			}


			// The file path is the text after the last semicolon, with "component" replaced by the
			// assembly name, combined under the fixed root.
			var actualPath = uri.LocalPath.Substring(uri.LocalPath.LastIndexOf(';') + 1).Replace("component", assemblyName);
			var fullPath = System.IO.Path.Combine(m_SolutionPath, actualPath);

			try
			{
				using (var fs = System.IO.File.Open(fullPath, System.IO.FileMode.Open))
				{
					using (var sr = new System.IO.StreamReader(fs))
					{
						while (sr.Peek() > 0)
						{
							var currentString = sr.ReadLine();
							var staticResourceMatch = m_StaticResourceRegex.Match(currentString);

							if (staticResourceMatch.Success)
							{
								// Takes the text between "{StaticResource" and "}" and drops a
								// ResourceKey= prefix. x:Type and x:Static expressions are skipped
								// because they are not resource keys.
								string resourceUsage = staticResourceMatch.Groups[1].Value.Trim().Replace("ResourceKey=", "");

								if (resourceUsage.IndexOf("x:type", StringComparison.InvariantCultureIgnoreCase) == -1 &&
									resourceUsage.IndexOf("x:static", StringComparison.InvariantCultureIgnoreCase) == -1)
								{
									if (!m_ResourceKeys.Contains(resourceUsage))
									{
										AppendLog(SH.Format("[NOT DEFINED USE] {0} @ {1}", resourceUsage, fullPath));
									}
								}
							}


							var match = m_ResourceKeyRegex.Match(currentString);
							if (match.Success)
							{
								string resourceKey = match.Groups[1].Value.Trim();
								m_ResourceKeys.Add(resourceKey);
								AppendLog(SH.Format("[Key] {0} @ {1}", resourceKey, fullPath));
							}

						}

					}
				}
			}
			catch (Exception ex)
			{
				// Open or read errors are logged rather than rethrown, so a caller looping over
				// files carries on.
				AppendLog(SH.Format("[Exception] {0} : {1}", fullPath, ex.Message));
			}
		}

		private void AppendLog(string message)
		{
			m_LogStringBuilder.AppendLine(message);
		}

		/// <summary>
		/// Writes the whole accumulated log, replacing any existing file; the in-memory log is
		/// kept.
		/// </summary>
		public void WriteResourceLoadingLog(string filename)
		{
			using (var fs = new System.IO.FileStream(filename, System.IO.FileMode.Create))
			{
				using (var sw = new System.IO.StreamWriter(fs))
				{
					sw.Write(m_LogStringBuilder.ToString());
				}
			}
		}
	}


#endregion
}

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	/// <summary>
	/// Process-wide singleton that associates objects with document contexts without keeping either
	/// alive. Map keys are weak keys, and contexts are held through weak references obtained from a
	/// shared cache.
	/// </summary>
	public class DocumentContextManager
	{
		private static readonly Lazy<DocumentContextManager> m_Current = new Lazy<DocumentContextManager>(() => new DocumentContextManager());
		public static DocumentContextManager Current => m_Current.Value;

		private ConcurrentDictionary<object, WeakReferenceRefKey<IDocumentContext>> m_ContextMap;
		private ConcurrentWeakRefCache<IDocumentContext> m_Contexts; 

		private DocumentContextManager()
		{
			m_ContextMap = new ConcurrentDictionary<object, WeakReferenceRefKey<IDocumentContext>>();
			m_Contexts = new ConcurrentWeakRefCache<IDocumentContext>();
		}


		/// <summary>
		/// A null target is ignored, and a null context removes the target's association.
		/// </summary>
		public void SetDocumentContext(object target, IDocumentContext context)
		{
			if (target == null)
				return;
			
			TryPurgeCollected();

			if (context == null)
			{
				m_ContextMap.TryRemove(target, out var candidateContextRemove);
				return;
			}

			var candidateContextKey = GetCreateContextKey(context);
			m_ContextMap[target.AsWeakKey()] = candidateContextKey;
		}

		/// <summary>
		/// Returns null for a null or unmapped object; otherwise it returns the context held by the
		/// stored weak reference.
		/// </summary>
		public IDocumentContext GetDocumentContext(object x)
		{
			if (x == null)
				return null;

			TryPurgeCollected();

			if (m_ContextMap.TryGetValue(x, out var candidate))
			{
				return candidate.Target;
			}

			return null;
		}

		internal WeakReferenceRefKey<IDocumentContext> GetCreateContextKey(IDocumentContext context)
		{
			m_Contexts.GetRef(context, true, out var candidate, out _);
			return candidate;
		}


		static readonly long m_PurgeTimeDelta = TimeSpan.FromSeconds(15).Ticks;
		long m_LastPurgeTime;
		long m_LastPurgeKey;
		long m_PurgeKey;
		/// <summary>
		/// Purges at most once per 15-second window across threads. A caller that sees the window
		/// has elapsed takes a new ticket and must win two compare-exchanges, first on the ticket
		/// and then on the last purge time. Concurrent callers that read the same old time
		/// therefore cannot both purge.
		/// </summary>
		private void TryPurgeCollected()
		{
			var lastPurgeTime = Interlocked.Read(ref m_LastPurgeTime);
			var currentTime = DateTime.UtcNow.Ticks;
			if (currentTime > lastPurgeTime + m_PurgeTimeDelta)
			{
				var thisKey = Interlocked.Increment(ref m_PurgeKey);
				var currentKey = Interlocked.Read(ref m_LastPurgeKey); // cash copy to guarantee competition
				if (Interlocked.CompareExchange(ref m_LastPurgeKey, thisKey, currentKey) == currentKey &&
				    Interlocked.CompareExchange(ref m_LastPurgeTime, currentTime, lastPurgeTime) == lastPurgeTime)
				{
					PurgeCollected();
				}
			}
		}

		private void PurgeCollected()
		{
			int removed = 0;
			int total = 0;
			foreach (var t in m_ContextMap)
			{
				// An entry is dropped when either its key object or its context is no longer
				// alive.
				if (!((WeakReferenceKey<object>)t.Key).IsAlive || !t.Value.IsAlive)
				{
					if (m_ContextMap.TryRemove(t.Key, out var key))
					{
						removed++;
					}
				}
				total++;
			}
		}

		/// <summary>
		/// Same lookup as GetDocumentContext, but it returns the weak reference itself, so a caller
		/// can hold it without keeping the context alive.
		/// </summary>
		internal WeakReferenceRefKey<IDocumentContext> GetDocumentContextRef(object target)
		{
			if (target == null)
				return null;

			TryPurgeCollected();

			if (m_ContextMap.TryGetValue(target, out var candidate))
			{
				return candidate;
			}

			return null;
		}
	}

	#region PropertyChangeUndoItem & Records

	/// <summary>
	/// A general purpose undo/redo redord that represents an undo item for a property change operation.
	/// </summary>
	public class PropertyChangeUndoItem : UndoItem, IMergeableUndoItem
	{
		/// <summary>
		/// A missing Option value is stored as UnsetValue, so undoing a first assignment writes
		/// UnsetValue back.
		/// </summary>
		public PropertyChangeUndoItem(PropertyKey key, Option<object> newValue, Option<object> previousValue) : base(key)
		{
			if (newValue.HasValue)
			{
				m_NewValue = newValue.Value;
			}
			else
			{
				m_NewValue = PropertyDefinitionBase.UnsetValue;
			}

			if (previousValue.HasValue)
			{
				m_PreviousValue = previousValue.Value;
			}
			else
			{
				m_PreviousValue = PropertyDefinitionBase.UnsetValue;
			}
		}

		protected override void DoRedoCore()
		{
			// Redo and undo do nothing when the key's target is null.
			var t = (PropertyKey)Key;

			//Assign it directly
			if (t.Target != null)
			{
				t.Property.Set(t.Target, m_NewValue);
			}
		}

		protected override void DoUndoCore()
		{
			var t = ((PropertyKey)Key);
			var target = t.Target;
			if (target != null)
			{
				t.Property.Set(target, m_PreviousValue);
			}
		}

		public static UndoItem Create(NotifyDictionaryChangedEventArgs<PropertyKey, object> change)
		{
			return new PropertyChangeUndoItem(change.Key, change.NewValue, change.PreviousValue);
		}

		object m_NewValue;
		object m_PreviousValue;

		/// <summary>
		/// Merging keeps this item's new value and takes the other item's previous value. When the
		/// other item is the earlier change, one undo covers both: merging 2→3 with 1→2 gives 1→3.
		/// </summary>
		void IMergeableUndoItem.MergeWith(IMergeableUndoItem undoItem)
		{
			m_PreviousValue = ((PropertyChangeUndoItem)undoItem).m_PreviousValue;
		}

		/// <summary>
		/// Accepts any PropertyChangeUndoItem; the keys are not compared here.
		/// </summary>
		bool IMergeableUndoItem.CanMergeWith(IMergeableUndoItem undoItem)
		{
			return undoItem is PropertyChangeUndoItem;
		}
	}


	/// <summary>
	/// Storage slot for one property key. Value starts as UnsetValue, so an unassigned record stays
	/// distinct from one holding null.
	/// </summary>
	public class PropertyRecord
	{
		public readonly PropertyKey Key;
		
		public PropertyDefinitionBase.PropertyFlagsState StateCache;
		public object Value = PropertyDefinitionBase.UnsetValue;

		public PropertyRecord(PropertyKey key)
		{
			Key = key;
		}
	}
#endregion
}
