/*
 * Builds the deploy/build selection dialog. Devices are sorted by name and each one is wrapped
 * first in a DeployResultItem and then in a DeployDialogItem. The dialog applies any caller
 * overrides and then fills a DeployResult with the devices the user selected. The grid columns are
 * made on first demand: a selection column, a name column and one checkbox column for each
 * non-commissioning platform. Their cells subscribe to item property changes so that cells and
 * headers refresh together, and those subscriptions are disposed with the dialog. DeployDialogItem
 * restores stored per-device settings and carries platform dependencies through a recursive
 * SetValue.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Extensions.PersistenceExtensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using System;
using System.Linq;
using System.Windows.Controls;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CommandManager = System.Windows.Input.CommandManager;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	/// <summary>
	/// Dialog logic whose result is a DeployResult. It also supplies its own grid columns through
	/// IColumnProvider.
	/// </summary>
	public class DeployDialog : DialogLogicBase<DeployResult>, IColumnProvider
	{
		private IEnumerable<DeployDialogItem> m_Items;
		private bool m_DialogAsDeploy;
		private bool m_OnlineChangesEnabled;
		private string m_HintMessage;
		private string m_WarningMessage;
		private string m_ErrorMessage;
		private ResourceColumnDataGridRules[] m_ColumnRules;
		/// <summary>
		/// Null until InitializeColumns runs. It then collects one handler for each generated cell,
		/// and OnDisposed disposes them.
		/// </summary>
		private List<IDisposable> m_Subscriptions;

		public IEnumerable<DeployDialogItem> Items => m_Items;

		public bool DialogAsDeploy
		{
			get => m_DialogAsDeploy;
			set => DoPropertyChange(ref m_DialogAsDeploy, nameof(DialogAsDeploy), value);
		}

		/// <summary>
		/// Has no backing field: the value lives on Result, so the choice leaves the dialog with
		/// the returned DeployResult.
		/// </summary>
		public bool OnlineChanges 
		{ 
			set
			{
				Result.OnlineChanges = value;
				RaisePropertyChanged(nameof(OnlineChanges));
			}
			get => Result.OnlineChanges;
		}

		public bool OnlineChangesEnabled
		{
			get => m_OnlineChangesEnabled;
			set => DoPropertyChange(ref m_OnlineChangesEnabled, nameof(OnlineChangesEnabled), value);
		}

		public string HintMessage
		{
			get => m_HintMessage;
			set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
		}

		public string WarningMessage
		{
			get => m_WarningMessage;
			set => DoPropertyChange(ref m_WarningMessage, nameof(WarningMessage), value);
		}

		public string ErrorMessage
		{
			get => m_ErrorMessage;
			set
			{
				DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
				// Makes WPF re-query CanExecute of bound commands, so their enabled state can
				// follow the new message.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		/// <summary>
		/// When selectItems is null, each device keeps the selection stored in its Deploy property.
		/// In the key arrays, a single "*" entry stands for all platform keys.
		/// </summary>
		public DeployDialog(IEnumerable<Item> devices, bool dialogAsDeploy,
							bool? selectItems = null, string[] unselectPlatformKeys = null, string[] selectPlatformKeys = null)
		{
			DialogAsDeploy = dialogAsDeploy;
			var deviceItems = devices.OrderBy(device => device.Get(ItemProperties.NameProperty)).Select(device => new DeployResultItem(device)).ToArray();

			m_Items = deviceItems.Select(resultItem => new DeployDialogItem(resultItem)).ToArray();

			// Runs before Result is built, so Result.Items already reflects the caller's
			// overrides.
			InitialSelection(selectItems, unselectPlatformKeys, selectPlatformKeys);

			HasResult = false;

			Result = new DeployResult
			{
				Items = Items.Where(i => i.IsSelected).Select(i => i.WrappedItem).ToArray()
			};

			// Collects the names of code projects in the global lookup whose IncludeInBuild is
			// false. For example, with projects A (included) and B (excluded), the warning lists
			// only "B".
			var selectedProjects = GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>().Where(prj => !prj.Get(ProjectBuildConfigurationProperties.IncludeInBuild)).Select(prj => prj.Get(ItemProperties.NameProperty)).ToArray();
			if (selectedProjects.Any())
			{
				WarningMessage = SH.Format(GT._("Projects selected NOT to build: {0}"), string.Join(", ", selectedProjects));
			}
			// define the OnlineChangesEnabled property
			UpdateOnlineChangesEnabled();

			// Check that all deployed devices define at least one platform
			CheckPlatformCapabilities();
		}

		/// <summary>
		/// Lists the names of devices that have no platform keys, separated by ", ". For example,
		/// with devices X and Y lacking platforms, the result is the prefix text followed by "X,
		/// Y". When there are none, the message is the empty string.
		/// </summary>
		private void CheckPlatformCapabilities()
		{
			var j = 0;
			var stringBuilder = new StringBuilder(GT._("These attached devices are not compatible with the current IDE version. Please update or re-attach the device with a new runtime version: "));
			foreach (var deviceItem in Items)
			{
				if (deviceItem.NoDefinedPlatforms())
				{
					if(j>0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(deviceItem.Name);
					j++;
				}
			}

			ErrorMessage = j > 0 ? stringBuilder.ToString() : "";
		}

		private ThreeStateCheckView GetDeployPlatformsColumnHeader(Definitions.DeployPlatformsModel.DeployPlatform dp)
		{
			// Declared before assignment so that the getter lambda can capture it and disable the
			// header itself.
			ThreeStateCheckView header = null;
			header = new ThreeStateCheckView(
				dp.Name,
				() =>
				{
					// The getter disables the header and reports false when no device supports the
					// platform. Otherwise it reports false when none are checked, null when some
					// are, and true when all are.
					var relevantItems = Items.Where(item => item.IsPlatformSupported(dp.Key)).ToArray();
					if (relevantItems.Length == 0)
					{
						header.IsEnabled = false;
						return false;
					}

					var checkedItems = relevantItems.Where(item => item.TryGetValue(dp.Key)).ToArray();
					if (checkedItems.Length == 0)
					{
						return false;
					}

					// For example, 3 supporting devices with 2 checked gives null, which is the
					// indeterminate state.
					return relevantItems.Length != checkedItems.Length ? (bool?)null : true;
				},
				value =>
				{
					foreach (var deviceItem in Items)
					{
						// An indeterminate click counts as unchecking. Devices that do not support
						// the platform are skipped inside SetValue.
						deviceItem.SetValue(dp.Key, value ?? false);
					}
				});
			return header;
		}

		private CheckView GetDeployPlatformsCellView(Definitions.DeployPlatformsModel.DeployPlatform dp, DeployDialogItem item)
		{
			// Returning null leaves this cell without a checkbox for a device that lacks the
			// platform.
			if (!item.WrappedItem.IsPlatformSupported(dp.Key))
			{
				return null;
			}

			return new CheckView(
			() => item.TryGetValue(dp.Key),
			value =>
			{
				item.SetValue(dp.Key, value);
				// Checking a platform also selects its device and rebuilds Result.Items.
				// Unchecking leaves the device selected.
				if (value)
				{
					item.IsSelected = true;
					Result.Items = Items.Where(i => i.IsSelected).Select(i => i.WrappedItem).ToArray();
					// Notifies the IsSelected subscription in the selection column, which
					// refreshes that cell and the Deploy header.
					item.RaiseIsSelectedPropertyChanged();                        }
			});
		}

		private void InitializeColumns()
		{
			// Commissioning platforms are not offered for deployment
			Definitions.DeployPlatformsModel.DeployPlatform[] deployablePlatforms = Definitions.DeployPlatformsModel.DeployPlatformsManager.Current.DeployPlatforms.Where(p => p.IsCommissioningPlatform == false).ToArray();

			m_Subscriptions = new List<IDisposable>();

			var columnsForDeploy = deployablePlatforms.Select(dp =>
			{
				var header = GetDeployPlatformsColumnHeader(dp);
				var rules = new ResourceColumnDataGridRules("DeployDialog_CheckBox")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create(dp.Key),
					Priority = 100,
					HeaderGenerator = () => header,
					CellViewGenerator = (x, y) =>
					{
						var item = y as DeployDialogItem;
						var cellView = GetDeployPlatformsCellView(dp, item);

						// Listens only for this platform's key, which SetValue, SetAll and
						// UnsetAll raise. cellView is null for unsupported platforms, while the
						// header still refreshes.
						m_Subscriptions.Add(item.AddPropertyChangedHandler(_ =>
						{
							cellView?.Refresh();
							header.Refresh();
						}, dp.Key));

						return cellView;
					}
				};
				return rules;
			}).ToArray();

			// The label is chosen from DialogAsDeploy once, when the columns are first built.
			var deployHeader = new ThreeStateCheckView(DialogAsDeploy ? GT._("Deploy") : GT._("Build"),
				 () => 
				 {
					 // The getter also keeps HasResult in step with the selection. For example, 4
					 // devices with 2 in Result.Items gives null (indeterminate), and 4 of 4 gives
					 // true.
					 if (Result.Items == null || Result.Items.Count() == 0)
					 {
						 HasResult = false;
						 return false;
					 }
					 HasResult = true;
					 return Items.Count() == Result.Items.Count() ? true : (bool?)null;
				 },
				 (bool? value) =>
				 {
					 // Null is treated as unchecking. Unchecking all sets Result.Items to null
					 // rather than to an empty list, which is why readers of Result.Items test for
					 // null.
					 if (value ?? false)
					 {
						 Result.Items = Items.Select(i => i.WrappedItem).ToArray();
					 }
					 else
					 {
						 Result.Items = null;
					 }
					 foreach (var i in Items)
					 {
						 i.IsSelected = value ?? false;
					 }
					 UpdateOnlineChangesEnabled();
				 });

			// Columns appear in this order: the selection column, the device name, then one column
			// per platform.
			m_ColumnRules = new []
			{
				new ResourceColumnDataGridRules("DeployDialog_CheckBox")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("Deploy"),
					Priority = 100,
					HeaderGenerator = () => deployHeader,

					// individual item selection checkbox controls
					CellViewGenerator = (x, y) =>
					{
						var item = y as DeployDialogItem;
						var cellView = new CheckView(() => Result.Items != null && Result.Items.Contains(item.WrappedItem),
							value =>
							{
								item.IsSelected = value;
								Result.Items = Items.Where(i => i.IsSelected).Select(i => i.WrappedItem).ToArray();
								deployHeader.Refresh();
								UpdateOnlineChangesEnabled();
							});
						// Simply refreshing view model of deployHeader doesn't work: deployHeader is not bound to any data grid row,
						// so let's listen to property changes directly
						m_Subscriptions.Add(item.AddPropertyChangedHandler(_ =>
						{
							cellView?.Refresh();
							deployHeader.Refresh();
						}, nameof(item.IsSelected)));

						return cellView;
					},
				},

				new ResourceColumnDataGridRules("DeployDialog_Name")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create(nameof(DeployDialogItem.Name)),
					Priority = 100,
					HeaderGenerator = () => GT._("Device Name"),
				},
			}.Concat(columnsForDeploy).ToArray();
		}

		private void UpdateOnlineChangesEnabled()
		{
			// True only when some selected device is a controller whose verified HwCapabilities
			// report the online-changes key as 1. Because the default is 1, a verified controller
			// without that key counts as supporting it. Terminals and unverified controllers never
			// enable the option.
			OnlineChangesEnabled = Result.Items != null && Result.Items.Any(item =>
			{
				if (item.ControllerOrTerminal.IsItem("controller"))
				{
					ControllerHwCapabilities hwCapabilities = item.ControllerOrTerminal.Get(ControllerProperties.HwCapabilities);
					
					if (hwCapabilities != null && hwCapabilities.Verified)
					{
						return hwCapabilities.TryGetValue("capabilities.execute.onlinechanges.supported", 1) == 1;
					}
				}
				return false;
			});
		}

		public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
		{
			// The rules are built once. Every call still creates new DataGridColumn objects from
			// them, treating each row as an IViewModel.
			if (m_ColumnRules == null)
			{
				InitializeColumns();
			}

			return m_ColumnRules.Select(c => c.CreateColumn(view, r => Tuple.Create<object, IViewModel>(null, (IViewModel)r)).Item1).ToArray().AsObservable();
		}

		/// <summary>
		/// Per device, unselect keys are applied before select keys, so a key in both arrays ends
		/// up true. SetValue cascades to dependencies, while "*" uses SetAll or UnsetAll, which do
		/// not.
		/// </summary>
		private void InitialSelection(bool? selectItems, string[] unselectPlatformKeys, string[] selectPlatformKeys)
		{
			foreach (var deviceItem in Items)
			{
				if(unselectPlatformKeys != null && unselectPlatformKeys.Length != 0)
				{
					if(unselectPlatformKeys.Length == 1 && unselectPlatformKeys[0] == "*")
					{
						deviceItem.UnsetAll();
					}
					else
					{
						foreach (string platformKey in unselectPlatformKeys)
						{
							deviceItem.SetValue(platformKey, false);
						}
					}
				}

				if(selectPlatformKeys != null && selectPlatformKeys.Length != 0)
				{
					if (selectPlatformKeys.Length == 1 && selectPlatformKeys[0] == "*")
					{
						deviceItem.SetAll();
					}
					else
					{
						foreach (string platformKey in selectPlatformKeys)
						{
							deviceItem.SetValue(platformKey, true);
						}
					}
				}

				// Overrides whatever selection DeployDialogItem.Initialize restored from the
				// stored settings.
				if (selectItems != null)
				{
					deviceItem.IsSelected = selectItems.Value;
				}
			}
		}

		protected override void OnDisposed()
		{
			base.OnDisposed();

			// Stays null when the grid never requested columns, so there may be nothing to
			// dispose.
			if (m_Subscriptions != null)
			{
				foreach (var i in m_Subscriptions.ToArray())
				{
					i.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// Row view model for one device, exposing its name, its selection and its per-platform flags.
	/// </summary>
	public class DeployDialogItem : ViewModelBase<DeployResultItem>
	{
		public string Name => base.WrappedItem.Name;

		public DeployDialogItem(DeployResultItem deployResultItem)
			: base(deployResultItem)
		{
			Initialize();
		}

		private void Initialize()
		{
			// With no stored Deploy settings, the device is selected and every platform key is
			// enabled. Otherwise the "deploy" entry sets the selection and every other entry
			// restores a platform flag directly, without any dependency cascade.
			var deploy = WrappedItem.ControllerOrTerminal.Get(DeployProperties.Deploy);
			IsSelected = true;
			if (deploy == null)
			{
				foreach(string key in WrappedItem.GetPlatformKeys())
				{
					WrappedItem.SetValue(key, true);
				}
			}
			else
			{
				foreach (var key in deploy.Keys)
				{
					if(key == "deploy")
					{
						IsSelected = deploy["deploy"];
					}
					else
					{
						WrappedItem.SetValue(key, deploy[key]);
					}
				}
			}
		}

		public bool IsPlatformSupported(string platformKey)
		{
			return WrappedItem.IsPlatformSupported(platformKey);
		}

		/// <summary>
		/// Keys the device does not support are ignored. Enabling a key recursively enables each
		/// key from GetDependentPlatformKeys. Disabling a key recursively disables each key from
		/// GetPlatformKeysThatDependsOn. Each change raises a property change named after its key.
		/// </summary>
		public void SetValue(string key, bool value)
		{
			if(!IsPlatformSupported(key))
			{
				return;
			}

			WrappedItem.SetValue(key, value);
			RaisePropertyChanged(key);


			if (value)
			{
				var dependentList = WrappedItem.GetDependentPlatformKeys(key);
				if (dependentList != null)
				{
					foreach (var dependentKey in dependentList)
					{
						SetValue(dependentKey, true);
					}
				}
			}
			else
			{
				var dependeeList = WrappedItem.GetPlatformKeysThatDependsOn(key);
				if (dependeeList != null)
				{
					foreach (var dependeeKey in dependeeList)
					{
						SetValue(dependeeKey, false);
					}
				}
			}
		}

		public bool TryGetValue(string key, bool defaultValue = false)
		{
			return WrappedItem.TryGetValue(key, defaultValue);
		}

		/// <summary>
		/// Sets every key from GetPlatformKeys directly, with no support check and no dependency
		/// cascade, and raises a change for each key.
		/// </summary>
		public void SetAll()
		{
			foreach (string platformKey in WrappedItem.GetPlatformKeys())
			{
				WrappedItem.SetValue(platformKey, true);
				RaisePropertyChanged(platformKey);
			}
		}

		public void UnsetAll()
		{
			foreach (string platformKey in WrappedItem.GetPlatformKeys())
			{
				WrappedItem.SetValue(platformKey, false);
				RaisePropertyChanged(platformKey);
			}
		}

		public bool NoDefinedPlatforms()
		{
			// True when the wrapped device reports no platform keys. CheckPlatformCapabilities
			// uses this to build the error message.
			return WrappedItem.GetPlatformKeys().Any() == false;
		}

		internal void RaiseIsSelectedPropertyChanged()
		{
			RaisePropertyChanged(nameof(IsSelected));
		}
	}

	/// <summary>
	/// Outcome read by the caller: whether online changes are wanted, and which devices to deploy
	/// or build.
	/// </summary>
	public class DeployResult
	{
		public bool OnlineChanges
		{
			get;
			set;
		}

		/// <summary>
		/// Null after the Deploy header is unchecked. Otherwise it holds the selected devices in
		/// the dialog's name order.
		/// </summary>
		public IEnumerable<DeployResultItem> Items
		{
			get;
			set;
		}

		public DeployResultItem GetDeployResultItem (Item controllerOrTerminal)
		{
			// Matches on the ControllerOrTerminal reference using ==, and returns null when no
			// item matches. Items must be non-null for this call.
			return Items.Where(deployResultItem => deployResultItem.ControllerOrTerminal == controllerOrTerminal).FirstOrDefault();
		}
	}
}
