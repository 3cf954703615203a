/*
 * Dialog logic for choosing which controllers to build. It edits in place a PrepareBuildResult
 * supplied by the caller, subscribing to each item's "Build" change to re-evaluate the Select All
 * and Deselect All commands. The subscriptions are bundled into one disposable and released in
 * OnDisposing. HasResult is set at construction and again on every change, so the dialog always
 * reports a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Commands;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Solution;
using Microsoft.Practices.Composite.Presentation.Commands;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class PrepareBuildDialog : DialogLogicBase<PrepareBuildResult>
	{
		public IEnumerable<PrepareBuildResultItem> BuildItems { get { return Result.BuildItems; } }

		private IDisposable m_Subscription;

		private RoutedCommandModel<object> m_SelectAllCommand;
		private RoutedCommandModel<object> m_DeselectAllCommand;

		public PrepareBuildDialog(PrepareBuildResult init)
		{
			Result = init;

			// BuildItems must already be set on init, because Select on a null sequence throws.
			// The handler uses commands that InitializeCommands creates just below, which works
			// because it only runs once some Build value changes later.
			m_Subscription = new CompoundDisposable<IDisposable>(BuildItems.Select(item => item.AddPropertyChangedHandler(i =>
			{
				m_SelectAllCommand.RaiseCanExecuteChanged();
				m_DeselectAllCommand.RaiseCanExecuteChanged();
				UpdateResult();
			}, "Build")));

			InitializeCommands();

			UpdateResult();
		}

		private void InitializeCommands()
		{
			// Select All is enabled only while some item is unchecked. Example: with three items
			// all checked it is disabled. Each Build it sets fires the handler above, which
			// re-evaluates both commands.
			m_SelectAllCommand = new RoutedCommandModel<object>(BuildCommands.SelectAll,
				delegate
				{
					if (BuildItems != null)
						foreach (var it in BuildItems)
							it.Build = true;
				},
				x => BuildItems != null && BuildItems.Any(item => !item.Build));
			CommandList.Add(m_SelectAllCommand);

			m_DeselectAllCommand = new RoutedCommandModel<object>(BuildCommands.DeselectAll,
				delegate
				{
					if (BuildItems != null)
						foreach (var it in BuildItems)
							it.Build = false;
				},
				x => BuildItems != null && BuildItems.Any(item => item.Build));
			CommandList.Add(m_DeselectAllCommand);
		}

		private void UpdateResult()
		{
			HasResult = true;
		}

		protected override void OnDisposing()
		{
			if (m_Subscription != null)
				m_Subscription.Dispose();

			base.OnDisposing();
		}
	}

	public class PrepareBuildResult : PropertyChangedNotifierBase
	{
		/// <summary>
		/// A public field set by whoever builds the result; the dialog only reads it.
		/// </summary>
		public IEnumerable<PrepareBuildResultItem> BuildItems;
	}

	public class PrepareBuildResultItem : PropertyChangedNotifierBase
	{
		private Item m_Controller;
		private bool m_Build;

		public Item Controller { get { return m_Controller; } }
		/// <summary>
		/// With no controller, the name falls back to the localized "&lt;unknown&gt;" text.
		/// </summary>
		public string ControllerName { get { return m_Controller != null ? ItemProperties.NameProperty.Get(m_Controller) : GT._("<unknown>"); } }

		public bool Build { get { return m_Build; } set { DoPropertyChange(ref m_Build, "Build", value); } }

		/// <summary>
		/// Writes the field directly, so no "Build" notification is raised during construction.
		/// </summary>
		public PrepareBuildResultItem(Item controller, bool build)
		{
			m_Controller = controller;
			m_Build = build;
		}
	}
}
