/*
 * Supports dialogs that edit an ordered list of state mapping views and produce a validated
 * mappings object as the dialog result. VarTypePrecomputedInfo caches, for each variable type,
 * whether its values are integer or boolean and what range they may take. The dialog base offers
 * move-up and move-down commands over the selected views, and UpdateResult rebuilds and validates
 * the result whenever items change. Derived classes supply the conversion between views and
 * mappings and the extended validation, and may set an extra validation callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using RALROVO.Core;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	/// <summary>
	/// Holds per-type data computed once in the constructor.
	/// </summary>
	public struct VarTypePrecomputedInfo
	{
		public readonly bool IsIntegerOrBoolType;
		public readonly Tuple<double, double> ValueRange;

		public readonly RALROVO.SharkPLC.Compiler.STLib.Type Type;

		public VarTypePrecomputedInfo(Type type)
		{
			Type = type;
			var elementaryType = type.TryToGetElementaryType(nonNullOnly: true);
			// A type without an elementary form gets no range and accepts any value.
			if (elementaryType != null)
			{
				var genericType = elementaryType.GetTypeGenericType();
				IsIntegerOrBoolType = genericType.Type == GenericType.Kind.Integer || genericType.Type == GenericType.Kind.Boolean;
				if (IsIntegerOrBoolType)
				{
					ValueRange = type.GetTypeNumberRange();
				}
				else
				{
					ValueRange = null;
				}
			}
			else
			{
				IsIntegerOrBoolType = false;
				ValueRange = null;
			}
		}

		internal bool CheckValueIsWithinRange(decimal value)
		{
			// Bounds are inclusive and compared as double; with a range of (0, 255), 255 passes
			// and 256 fails.
			return (!IsIntegerOrBoolType) || (double)value >= ValueRange.Item1 && (double)value <= ValueRange.Item2;
		}
	}

	public abstract class StateMappingsDialogBase<TMappings, TMapping, TMappingView> : DialogLogicBase<TMappings>, ILocallyCommandable, System.IDisposable where TMappings : StateMappingsBase<TMapping> where TMapping : StateMapping where TMappingView : StateMappingViewBase<TMapping>
	{
		public ObservableCollectionImpl<TMappingView> Mappings { get; private set; }
		public Type[] VariableTypes { get; private set; }

		protected TMappingView m_SelectedItem;
		public TMappingView SelectedItem
		{
			get { return m_SelectedItem; }
			set { this.DoPropertyChange(ref m_SelectedItem, nameof(SelectedItem), value); }
		}

		protected bool m_TextBoxVisibility;
		protected IDisposable m_Subscription;
		protected PropertyChangedEventHandler m_StateMappingViewPropertyChangedHandler;

		protected VarTypePrecomputedInfo[] m_VarTypePrecomputedInfos;

		/// <summary>
		/// Optional callback that runs after the built-in checks in UpdateResult.
		/// </summary>
		protected Func<TMappings, ValidationResult> m_ExtraValidationMethod;

		protected string m_HintMessage;
		protected string m_WarningMessage;
		protected string m_ErrorMessage;

		public string HintMessage
		{
			get { return m_HintMessage; }
			set { this.DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
		}

		public string WarningMessage
		{
			get { return m_WarningMessage; }
			set { this.DoPropertyChange(ref m_WarningMessage, nameof(WarningMessage), value); }
		}

		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			set
			{
				this.DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
				// Makes WPF re-query CanExecute, so command states follow the new error.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public bool TextBoxVisibility
		{
			get { return m_TextBoxVisibility; }
			set { this.DoPropertyChange(ref m_TextBoxVisibility, nameof(TextBoxVisibility), value); }
		}

		protected virtual void OnCurrentItemPropertyChanged(object s, PropertyChangedEventArgs e)
		{
			UpdateResult();
		}

		protected virtual void InitializeCommands()
		{
			// CanExecute requires a selection and requires that every selected view can move,
			// which keeps MoveUp and MoveDown from looking past the ends. After a move, the
			// outermost moved view is passed to ScrollIntoView.
			CommandList.AddRange(
				new RoutedCommandModel<object>(StateMappingsDialogCommands.MoveUp, x =>
				{
					var selectedMappings = Mappings.Where(i => i.IsSelected).ToList();
					selectedMappings.MoveUp(Mappings);
					ScrollIntoView = selectedMappings.OrderBy(i => i.OrderIndex).FirstOrDefault();
				},
				x => Mappings.Any(i => i.IsSelected) && Mappings.Where(i => i.IsSelected).All(i => i.CanMoveUp(Mappings))
			),
				new RoutedCommandModel<object>(StateMappingsDialogCommands.MoveDown, x =>
				{
					var selectedMappings = Mappings.Where(i => i.IsSelected).ToList();
					selectedMappings.MoveDown(Mappings);
					ScrollIntoView = selectedMappings.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
				},
				x => Mappings.Any(i => i.IsSelected) && Mappings.Where(i => i.IsSelected).All(i => i.CanMoveDown(Mappings))
			));
		}

		public decimal NextValue
		{
			// The largest Value plus one, or 0 when the list is empty; values 3 and 7 give 8.
			get { var maximal = Mappings.OrderByDescending(sm => sm.Value).FirstOrDefault(); return maximal != null ? maximal.Value + decimal.One : 0; }
		}

		object m_ScrollIntoView;
		public object ScrollIntoView
		{
			get { return m_ScrollIntoView; }
			set
			{
				// The stored value is reset to null right after the change, so each assignment
				// acts as a one-shot request and the property reads null afterwards.
				if (value != null)
				{
					this.DoPropertyChange(ref m_ScrollIntoView, nameof(ScrollIntoView), value);
				}

				this.DoPropertyChange<object>(ref m_ScrollIntoView, nameof(ScrollIntoView), null);
			}
		}

		void HandleCurrentItemPropertyChanged(object s, PropertyChangedEventArgs e) => OnCurrentItemPropertyChanged(s, e);
		/// <summary>
		/// Views are subscribed when added and unsubscribed when removed, and both changes
		/// revalidate.
		/// </summary>
		void OnItemAdded(TMappingView m) { m.PropertyChanged += m_StateMappingViewPropertyChangedHandler; UpdateResult(); }
		void OnItemRemoved(TMappingView m) { m.PropertyChanged -= m_StateMappingViewPropertyChangedHandler; UpdateResult(); }

		void MoveUpExecute(object x)
		{
			var selectedMappings = Mappings.Where(i => i.IsSelected).ToList();
			selectedMappings.MoveUp(Mappings);
			ScrollIntoView = selectedMappings.OrderBy(i => i.OrderIndex).FirstOrDefault();
		}
		bool CanMoveUpAction(object x) => Mappings.Any(i => i.IsSelected) && Mappings.Where(i => i.IsSelected).All(CanMoveUpAction);
		bool CanMoveUpAction(TMappingView i) => i.CanMoveUp(Mappings);

		void MoveDownExecute(object x)
		{
			var selectedMappings = Mappings.Where(i => i.IsSelected).ToList();
			selectedMappings.MoveDown(Mappings);
			ScrollIntoView = selectedMappings.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
		}
		bool CanMoveDownAction(object x) => Mappings.Any(i => i.IsSelected) && Mappings.Where(i => i.IsSelected).All(CanMoveDownAction);
		bool CanMoveDownAction(TMappingView i) => i.CanMoveDown(Mappings);

		abstract protected IEnumerable<TMappingView> GetStateMappingViews(TMappings stateMappings);
		abstract protected TMappings GetStateMappings(IEnumerable<TMapping> mappings);

		/// <summary>
		/// Guards UpdateResult against re-entry: property changes raised inside it can lead back to
		/// UpdateResult, and those nested calls return at once. The finally block clears the flag
		/// even when validation throws.
		/// </summary>
		volatile bool m_SkipUpdateResult;
		protected void UpdateResult()
		{
			if (m_SkipUpdateResult)
			{
				return;
			}

			m_SkipUpdateResult = true;
			try
			{
				// First we "read-out" all defined mappings
				TextBoxVisibility = Mappings.Where(i=>i.IsSelected).Count() == 1;
				// Mappings are built in OrderIndex order, so the result follows the displayed
				// order rather than the order of the collection.
				var stateMappings = GetStateMappings(Mappings.OrderBy(m => m.OrderIndex).Select(m => m.GetStateMapping()));

				// Then we run basic validation.
				ErrorMessage = null;
				WarningMessage = null;
				var violations = Mappings.FirstOrDefault(mapping => mapping.ErrorMessage != null);
				if (violations != null)
				{
					// The reported index is the view's position in Mappings, not its OrderIndex.
					ErrorMessage = SH.Format(GT._("Mapping with index {0}: {1}"), Mappings.IndexOf(violations), violations.ErrorMessage);
					HasResult = false;
					Result = default(TMappings);
					return;
				}
				else
				{
					Result = stateMappings;
					HasResult = true;
				}

				// Then perform extended validation (if any predefined)
				ValidateStateMappings(stateMappings);
				// ValidateStateMappings may clear HasResult, which stops any further checks.
				if (!HasResult)
				{
					return;
				}

				if (m_ExtraValidationMethod != null)
				{
					var result = m_ExtraValidationMethod(stateMappings);
					// A null result, or one below Warning, is ignored; an error discards the
					// result, while a warning keeps it and only sets the message.
					if (result != null && result.Level >= ValidationResult.Levels.Warning)
					{
						if (result.Level >= ValidationResult.Levels.Error)
						{
							ErrorMessage = result.Message;
							Result = default(TMappings);
							HasResult = false;
							return;
						}
						else
						{
							WarningMessage = result.Message;
						}
					}
				}
			}
			finally
			{
				m_SkipUpdateResult = false;
			}
		}

		abstract protected void ValidateStateMappings(TMappings stateMappings);

		protected virtual bool CheckValueIsWithinRanges(decimal value)
		{
			// The value must fit every cached type; with no cached types, any value passes.
			return m_VarTypePrecomputedInfos.All(info => info.CheckValueIsWithinRange(value));
		}

		protected override void OnDisposing()
		{
			// The null check means a second disposal skips the subscription.
			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
				m_Subscription = null;
			}
			base.OnDisposing();
		}
	}
}
