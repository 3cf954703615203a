/*
 * Dialog logic for choosing which controllers to deploy to. It edits in place a
 * PrepareDeployResult supplied by the caller and subscribes to each item's "Deploy" change,
 * refreshing the enabled state of Select All and Deselect All. The subscriptions are disposed in
 * OnDisposing, and HasResult is set at construction and after each change. The result also carries
 * an OnlineChanges flag with change notification.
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
	public class PrepareDeployDialog : DialogLogicBase<PrepareDeployResult>
	{
		public IEnumerable<PrepareDeployResultItem> DeployItems { get { return Result.DeployItems; } }

		private IDisposable m_Subscription;

		private RoutedCommandModel<object> m_SelectAllCommand;
		private RoutedCommandModel<object> m_DeselectAllCommand;

		public PrepareDeployDialog(PrepareDeployResult init)
		{
			Result = init;

			// DeployItems must be non-null before construction, since Select throws on null. The
			// handler uses commands created afterwards in InitializeCommands, which is fine
			// because it only fires on a later Deploy change.
			m_Subscription = new CompoundDisposable<IDisposable>(DeployItems.Select(item => item.AddPropertyChangedHandler(i =>
			{
				m_SelectAllCommand.RaiseCanExecuteChanged();
				m_DeselectAllCommand.RaiseCanExecuteChanged();
				UpdateResult();
			}, "Deploy")));

			InitializeCommands();

			UpdateResult();
		}

		private void InitializeCommands()
		{
			// Deselect All is enabled only while at least one item is checked. Example: one
			// checked item out of four keeps it enabled, and running it fires the handler, which
			// disables it.
			m_SelectAllCommand = new RoutedCommandModel<object>(BuildCommands.SelectAll,
				delegate
				{
					if (DeployItems != null)
						foreach (var it in DeployItems)
							it.Deploy = true;
				},
				x => DeployItems != null && DeployItems.Any(item => !item.Deploy));
			CommandList.Add(m_SelectAllCommand);

			m_DeselectAllCommand = new RoutedCommandModel<object>(BuildCommands.DeselectAll,
				delegate
				{
					if (DeployItems != null)
						foreach (var it in DeployItems)
							it.Deploy = false;
				},
				x => DeployItems != null && DeployItems.Any(item => item.Deploy));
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

	public class PrepareDeployResult : PropertyChangedNotifierBase
	{
		private bool m_OnlineChanges;

		/// <summary>
		/// A public field set by the code that builds the result; this dialog does not replace it.
		/// </summary>
		public IEnumerable<PrepareDeployResultItem> DeployItems;

		/// <summary>
		/// Raises "OnlineChanges" through DoPropertyChange, so bound views see updates.
		/// </summary>
		public bool OnlineChanges { get { return m_OnlineChanges; } set { DoPropertyChange(ref m_OnlineChanges, "OnlineChanges", value); } }
	}

	public class PrepareDeployResultItem : PropertyChangedNotifierBase
	{
		private Item m_Controller;
		private bool m_Deploy;

		public Item Controller { get { return m_Controller; } }
		public string ControllerName { get { return m_Controller != null ? ItemProperties.NameProperty.Get(m_Controller) : GT._("<unknown>"); } }

		public bool Deploy { get { return m_Deploy; } set { DoPropertyChange(ref m_Deploy, "Deploy", value); } }

		/// <summary>
		/// Writes the field directly, so constructing an item raises no "Deploy" notification.
		/// </summary>
		public PrepareDeployResultItem(Item controller, bool deploy)
		{
			m_Controller = controller;
			m_Deploy = deploy;
		}
	}
}
