/*
 * Shows a controller's configuration as one node in the solution tree, with at most one child view
 * built from the controller's advanced network settings. The node rebuilds that child whenever the
 * controller's Configuration property changes, and it keeps the root SolutionDocumentView's flat
 * row list in step as children are replaced, expanded or collapsed. Selecting the node puts its
 * lookup under the root's lookup, and deselecting takes it out. It also offers commands to
 * download, upload, reset and export controller parameters, each enabled only in the default
 * editing mode. Upload runs as a three-stage dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;

// ReSharper disable once CheckNamespace
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
	public class ControllerConfigurationItemView : ViewModelBase, ISolutionItemView
	{
		// The tree's automation id (ISolutionItemView), the class name as 419's solution items give theirs
		public string AutomationId => "ControllerConfigurationItemView";

		#region IChild<SolutionDocumentView>, ISolutionItemView

		/// <summary>
		/// Set once by Dispose; after that, selection changes are ignored.
		/// </summary>
		private bool m_Disposed;
		/// <summary>
		/// Built on first selection, not in the constructor; building it also adds this view to
		/// ContextsList.
		/// </summary>
		private Lazy<LookupBase> m_Lookup;

		//Child
		public IObservableEnumerable<ISolutionItemView> Children
		{
			get { return m_Children; }
		}

		private ObservableCollectionImpl<ISolutionItemView> m_Children;
		private IDisposable m_ControllerChangedSubscription;

		public string Name
		{
			get { return GT._("Configuration"); }
		}

		public string EditName { get { return Name; } set { } }
		public bool EditNameMode { get { return false; } }

		public BitmapSource Icon { get; protected set; }

		public virtual System.Windows.Media.SolidColorBrush IconColorOverlay
		{
			get { return null; }
		}

		public BitmapSource OverlayIcon { get { return null; } }

		public bool FocusOnLoad { get; set; }
		public bool SelectOnLoad { get; set; }

		protected override void OnSelected()
		{
			if (m_Disposed) return;
			// Makes this view, registered as "ISelectable", reachable through the root document's
			// lookup while it is selected; the first call here creates the lazy lookup.
			GlobalContext.LookupManager.GetLookup(ViewHelpers.GetPredecessor<SolutionDocumentView>(this)).AddChild(m_Lookup.Value);
		}

		protected override void OnDeselected()
		{
			if (m_Disposed) return;
			GlobalContext.LookupManager.GetLookup(ViewHelpers.GetPredecessor<SolutionDocumentView>(this)).RemoveChild(m_Lookup.Value);
		}

		/// <summary>
		/// Builds the new child list before touching the old children, then swaps them. The old
		/// rows must leave the flat view while the old children are still in m_Children, or they
		/// would stay visible after disposal.
		/// </summary>
		private void UpdateChildren()
		{
			List<ISolutionItemView> l = new List<ISolutionItemView>();
			if (Controller != null)
			{
				var params2 = ControllerProperties_Configuration.Configuration.Get(Controller);
				if (params2 != null)
				{
					var advNws = ControllerConfigurationProperties.AdvancedNetworkProperty.Get(params2);
					if (advNws != null)
					{
						// The view is looked up by this class's name with the advanced network
						// object as its model; a result that is not an ISolutionItemView is
						// dropped, which leaves the node with no children.
						var view = ViewsManager.GetView("ControllerConfigurationItemView", advNws) as ISolutionItemView;
						if (view != null)
						{
							// Makes this node the child's parent, so the child's Depth and parent
							// chain resolve through this node.
							view.ParentInfo.ParentSetter = this;
							l.Add(view);
						}
					}
				}
			}

			var predecessor = ViewHelpers.GetPredecessor<SolutionDocumentView>(this);

			// Children are in the flat view only while this node is expanded, so they are removed
			// only then.
			if ((predecessor != null) && IsExpanded)
			{
				RemoveVisibleChildren(predecessor);
			}

			DisposeChildren();

			m_Children.AddRange(l);

			// New children are shown only if this node and every expandable ancestor are open.
			if ((predecessor != null) && IsParentChainExpanded && IsExpanded)
			{
				AddVisibleChildren(predecessor);
			}

			if (predecessor != null)
			{
				predecessor.CollectionViewRefresh();
			}
			// IsExpandable depends on the child count, which may have just changed.
			RaisePropertyChanged("IsExpandable");
		}

		public IEnumerable<IViewModel> GetChildrenViews()
		{
			return m_Children;
		}

		public IParentInfo<object> ParentInfo { get; private set; }
		/// <summary>
		/// One DEPTH_STEP deeper than a parent that reports an order, and 0 otherwise; for a parent
		/// at depth d this gives d + DEPTH_STEP.
		/// </summary>
		public int Depth { get { return ParentInfo.Parent is ITreeOrder<object> ? ((ITreeOrder<object>)ParentInfo.Parent).Depth + SolutionDocumentView.DEPTH_STEP : 0; } }
		private int m_AbsoluteOrder;
		public int AbsoluteOrder { get { return m_AbsoluteOrder; } }


		//Child
		public bool m_ExpandAllowed;
		public bool ExpandAllowed
		{
			get
			{
				return m_ExpandAllowed;
			}
			set
			{
				// Also raises IsExpandable, because that property combines this flag with the
				// child count.
				DoPropertyChange(ref m_ExpandAllowed, "ExpandAllowed", value);
				RaisePropertyChanged("IsExpandable");
			}
		}

		//Child
		public bool IsExpandable
		{
			// False when there are no children, even if expanding is allowed.
			get { return ExpandAllowed && (m_Children.Count() > 0); }
		}

		private bool m_IsExpanded;
		//Child
		public bool IsExpanded
		{
			get
			{
				return m_IsExpanded;
			}
			set
			{
				// Does nothing if the value is unchanged or the node has no root yet. When
				// expanding, rows are added before the flag changes; when collapsing, the flag
				// changes first and then the rows are removed.
				var predecessor = this.GetPredecessor<SolutionDocumentView>();

				// Refuse to expand/collapse without a root view.
				if ((predecessor != null) && (m_IsExpanded != value))
				{
					if (value)
					{
						AddVisibleChildren(predecessor);
						DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
					}
					else
					{
						DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
						RemoveVisibleChildren(predecessor);
					}
				}
			}
		}

		//Child
		public bool IsParentChainExpanded
		{
			get
			{
				// True when there are no expandable ancestors.
				return this.Parents().OfType<IExpandable>().All(p => p.IsExpanded);
			}
		}

		public void AddSelfAndVisibleChildren(SolutionDocumentView root)
		{
			// Adds this row, then recurses into its descendants as deep as each expanded level
			// allows.
			root.FlatView.Add(this);

			if (IsExpanded)
			{
				AddVisibleChildren(root);
			}
		}

		private void AddVisibleChildren(SolutionDocumentView root)
		{
			if (m_Children != null)
			{
				foreach (var child in m_Children)
				{
					child.AddSelfAndVisibleChildren(root);
				}
			}
		}

		public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
		{
			// Child rows are removed whether or not this node is expanded.
			root.FlatView.Remove(this);
			RemoveVisibleChildren(root);
		}

		private void RemoveVisibleChildren(SolutionDocumentView root)
		{
			if (m_Children != null)
			{
				foreach (var child in m_Children)
				{
					child.RemoveSelfAndVisibleChildren(root);
				}
			}
		}

		//Child
		public bool CanCopy()
		{
			// This node cannot be copied, pasted or deleted; Copy, Paste and Delete throw, so
			// callers must check the Can methods first.
			return false;
		}

		public bool CanPaste(IRalrovoSerializable o)
		{
			return false;
		}

		public IRalrovoSerializable Copy()
		{
			throw new NotSupportedException();
		}

		public void Paste(IRalrovoSerializable o)
		{
			throw new NotSupportedException();
		}

		//Child
		public bool CanDelete()
		{
			return false;
		}

		public void Delete()
		{
			throw new NotSupportedException();
		}
		#endregion


		#region ControllerConfigurationItemView

		private void InitIcon()
		{
			// The icon name comes from metadata on the runtime type, so a subclass can carry its
			// own icon.
			string icon = MetadataProperties.Icon0.Get(GetType()) as string;
			Icon = BitmapHelpers.TryGetBitmapImage(icon);
		}

		public ControllerConfigurationItemView(Item controller)
		{
			m_Children = new ObservableCollectionImpl<ISolutionItemView>();
			// An atomic increment on the shared counter gives each view a distinct creation-order
			// number, even when views are created on several threads.
			m_AbsoluteOrder = Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
			m_ExpandAllowed = true;
			// The controller must not be null, because the subscription below is made on it.
			Controller = controller;

			ParentInfo = new ParentInfo();

			IsVisible = true;

			InitIcon();

			SetupLookup();

			UpdateChildren();
			// Any change to the controller's Configuration property rebuilds the child list;
			// Dispose ends this subscription.
			m_ControllerChangedSubscription = Controller.AddPropertyChangedHandler(c => UpdateChildren(), ControllerProperties_Configuration.Configuration.Name);

			CommandList.AddRange(new[]
				{
					new RoutedCommandModel<object>(
						ControllerCommands.GetParameters, 
						async x =>
						{
							// Download asks only for the probing method, with the checkbox hidden,
							// then reads parameters using that method and the current command
							// token.
							var setParamsDialogResult = new SetParametersDialogResult(Controller);
							var p = new SelectPlcProbingMethodDialog(setParamsDialogResult, showCheckBox: false, defaultCheckBox: false);

							var result = await p.ShowAsync(GT._("Download configuration")).OnResult();

							var GetParams = GetParametersTaskParams.CreateForUpdate(CommandContext.CurrentToken, Controller, result.ProbeMethod);

							await GetControllerParametersTask.Bundle.InvokeAsync(GetParams);
						},
						_ => EditingModes.Default.IsCurrent()),

					new RoutedCommandModel<object>(
						ControllerCommands.SetParameters, 
						async x =>
						{
							// The dialog result is not used; uploading happens inside the dialog
							// stages built by CreateSetParamsDialog.
							var result = await CreateSetParamsDialog(Controller).ShowAsync<ControllerOperationResultBase>(GT._("Upload configuration"));
						},
						_ => EditingModes.Default.IsCurrent()),

					new RoutedCommandModel<object>(
						ControllerCommands.ResetToFactoryDefaults, 
						async x =>
						{
							// The reset task runs only when the user confirms with Yes.
							if (MessageBox.Show(GT._("Reset to factory defaults?"), GT._("Confirmation"), MessageBoxButton.YesNo) == true)
							{
								await ResetToFactoryDefaultsTask.Bundle.InvokeAsync(CommandContext.CurrentToken, Controller);
							}
						},
						_ => EditingModes.Default.IsCurrent()),

					new RoutedCommandModel<object>(
						ControllerCommands.ExportParameters, 
						async x =>
						{
							// ExportOnly with DeployParams probing runs the set-parameters task
							// without uploading to the controller.
							var SetParams = new SetParametersTaskParams(CommandContext.CurrentToken, Controller, PlcProbingMethod.DeployParams) { ExportOnly = true };

							await SetControllerParametersTask.Bundle.InvokeAsync(SetParams);

							string warnings, errors, info;
							// Each message category is sent to the deploy output only when it is
							// not null, and no items are attached.
							SetParams.ProcessMessages(out warnings, out errors, out info);

							if (errors != null)
							{
								DeployTask.EmitError(SetParams.Controller, new Item[0], errors);
							}
							if (warnings != null)
							{
								DeployTask.EmitWarning(SetParams.Controller, new Item[0], warnings);
							}
							if (info != null)
							{
								DeployTask.EmitInfo(SetParams.Controller, new Item[0], info);
							}
						},
						_ => EditingModes.Default.IsCurrent())
				});
		}

		/// <summary>
		/// Only defines the lookup; nothing is created until OnSelected or OnDeselected first reads
		/// it.
		/// </summary>
		private void SetupLookup()
		{
			m_Lookup = new Lazy<LookupBase>(() =>
			{
				ContextsList.Add(this);
				LookupBase l = GlobalContext.LookupManager.GetLookup(this);
				l.SetValue("ISelectable", this);
				return l;
			});
		}

		/// <summary>
		/// Disposes each child that implements IDisposable, then empties the collection, so
		/// UpdateChildren always starts from no children.
		/// </summary>
		private void DisposeChildren()
		{
			foreach (var child in m_Children)
			{
				if (child is IDisposable)
				{
					(child as IDisposable).Dispose();
				}
			}
			m_Children.Clear();
		}

		public void Dispose()
		{
			// Repeated calls do nothing; the first call drops the controller reference and stops
			// listening for configuration changes.
			if (!m_Disposed)
			{
				m_Disposed = true;
				Controller = null;
				if (m_ControllerChangedSubscription != null)
				{
					m_ControllerChangedSubscription.Dispose();
				}
			}
		}

		public Item Controller { get; private set; }

		public static IDialogLogic<ControllerOperationResultBase> CreateSetParamsDialog(Item controller)
		{
			// The stage factory receives the previous stage and its result. A null previous stage
			// yields probing selection, which is followed by the proxy check and then the
			// parameter dialog, and the parameter dialog closes the sequence.
			return PrevNextDialogLogic.Create<ControllerOperationResultBase>((prev, result) =>
			{
				// First dialog
				if (prev == null)
				{
					var setParamsDialogResult = new SetParametersDialogResult(controller);

					string checkBoxContent = null;
					bool showCheckBox = true;
					var caps = ControllerProperties.HwCapabilities.Get(controller);
					if ((caps != null) && (caps.Loaded))
					{
						// A missing capability gives an empty string, which matches no branch, so
						// the checkbox is shown without custom text. For example, "RequiredOS"
						// lowercases to "requiredos", which shows the reboot notice and hides the
						// checkbox.
						var restartMethod = caps.TryGetValue("capabilities.platform.hwconfiguration.restartmethod", "").ToLowerInvariant();
						if (restartMethod == "requiredos")
						{
							checkBoxContent = GT._("PLC will be rebooted after HW configuration upload");
							showCheckBox = false;
						}
						else if (restartMethod == "optionalrt")
						{
							checkBoxContent = GT._("Network configuration will be applied immediately after upload, for other options reboot is required");
							showCheckBox = true;
						}
						else if (restartMethod == "optionalall")
						{
							checkBoxContent = GT._("PLC reboot is required for HW configuration to take effect");
							showCheckBox = true;
						}
					}

					// First stage: selecting PLC probe mode
					return new SelectPlcProbingMethodDialog(setParamsDialogResult, showCheckBox: showCheckBox, defaultCheckBox: false, checkBoxContent: checkBoxContent)
						.CreateStage();
				}

				// Second stage: checking upload over proxy
				if (prev is SelectPlcProbingMethodDialog)
					return new ConfigurationUploadOverProxyCheck(result)
						.CreateStage();
				// Third stage: setting parameters
				if (prev is ConfigurationUploadOverProxyCheck)
					return new DialogSetParameters(result)
						.CreateStage(close: true);

				// Reached only if a stage this factory did not create is passed back as the
				// previous stage.
				throw new Exception("Unknown previous state");
			});
		}

		#endregion
	}
}
