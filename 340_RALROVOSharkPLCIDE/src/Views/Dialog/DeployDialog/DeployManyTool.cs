/*
 * Builds the row models for a dialog that lists devices to build or deploy, and drives its column
 * headers. For each device it makes one row view and one result item that share state; the row
 * goes into both Children and FlatView, and the result item goes into Result.DeployItems. Each
 * header checkbox state is derived from the rows: true when every applicable row is set, null when
 * only some are, and false when none are or no row applies. The HeaderClick command flips a whole
 * column across the rows. Columns are built on first request, and the Program cell picks its
 * editor type from the device type and its capabilities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions.Collections;
using System.Reflection;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.DeployDialog
{
	public class DeployManyTool : ListViewModelBase<DeployManyItemView>, IColumnProvider, ILocallyCommandable, IFlatListView<DeployManyItemView>
	{
		/// <summary>
		/// Stays null until the first GetColumns call builds it; later calls reuse the same rules.
		/// </summary>
		private ResourceColumnDataGridRules[] m_ColumnRules;

		private LookupBase m_Lookup;

		/// <summary>
		/// Backing fields for the default-state properties below; each setter raises
		/// PropertyChanged with its property's name.
		/// </summary>
		private bool m_DeployToggleButtonDefaultState;
		private bool m_WebToggleButtonDefaultState;
		private bool m_GraphicToggleButtonDefaultState;
		private bool m_TargetSpecificToggleButtonDefaultState;
		private bool m_ProgramToggleButtonDefaultState;
		private bool m_LcdToggleButtonDefaultState;

		public List<Item> Devices { get; set; }
		/// <summary>
		/// m_Deploy is fixed by the constructor, so the header reads Deploy or Build for the
		/// dialog's whole life.
		/// </summary>
		public string DeployColumnName { get { return m_Deploy ? GT._("Deploy") : GT._("Build"); } }
		/// <summary>
		/// Unlike the other columns there is no capability filter here, so an empty FlatView gives
		/// true, because All on an empty sequence is true.
		/// </summary>
		public bool? DeployCheckBoxState { get { return FlatView.All(c => c.Deploy) ? (bool?)true : FlatView.Any(c => c.Deploy) ? (bool?)null : false; } }
		public bool? WebCheckBoxState
		{
			get
			{
				// Only rows whose device can deploy web count, and none of them gives false rather
				// than All's vacuous true. Web is nullable, and == true treats null as unset:
				// [true, null] gives null.
				var webDevices = FlatView.Where(a => a.WrappedItem.CanDeployWeb).ToList();
				if (webDevices.Count == 0)
					return false;
				else
					return webDevices.All(c => c.Web == true) ? (bool?)true : webDevices.Any(c => c.Web == true) ? (bool?)null : false;
			}
		}
		public bool? GraphicCheckBoxState
		{
			get
			{

				// Same rule as the Web state, restricted to devices that can deploy graphics.
				var graphicDevices = FlatView.Where(a => a.WrappedItem.CanDeployGraphic).ToList();
				if (graphicDevices.Count == 0)
					return false;
				else
					return graphicDevices.All(c => c.Graphic == true) ? (bool?)true : graphicDevices.Any(c => c.Graphic == true) ? (bool?)null : false;
			}
		}

		public bool? TargetSpecificCheckBoxState
		{
			get
			{
				// Same rule as the Web state, restricted to devices that can deploy
				// target-specific content.
				var target1x2DerivedControllers = FlatView.Where(a => a.WrappedItem.CanDeployTargetSpecific).ToList();
				if (target1x2DerivedControllers.Count == 0)
					return false;
				else
					return target1x2DerivedControllers.All(c => c.TargetSpecific == true) ? (bool?)true : target1x2DerivedControllers.Any(c => c.TargetSpecific == true) ? (bool?)null : false;
			}
		}

		public bool? ProgramCheckBoxState
		{
			get
			{
				// In this file ProgramView is assigned only when the Program column's cell is
				// generated, so this state stays false until then.
				if (FlatView.Any(a => a.ProgramView != null))
				{
					// Read by reflection because ProgramView can be several unrelated types; views
					// without a Program property are skipped, and the (bool) casts below throw if
					// its value is not a bool.
					var rawValues =
						FlatView.Where(a => a.ProgramView != null)
								.Where(b => b.ProgramView.GetType().GetProperty("Program") != null)
								.Select(a => a.ProgramView.GetType().GetProperty("Program").GetValue(a.ProgramView)).ToList();
					// Every row had a view, but none exposes Program.
					if (rawValues.Count == 0)
						return false;
					if (rawValues.All(c => (bool)c))
						return true;
					if (rawValues.Any(c => (bool)c))
						return null;
					return false;
				}
				else
				{
					return false;
				}
			}
		}

		public bool? LcdCheckBoxState
		{
			get
			{
				// Same scheme as the Program state, reading the Lcd property instead.
				if (FlatView.Any(a => a.ProgramView != null))
				{
					var rawValues =
						FlatView.Where(a => a.ProgramView != null)
								.Where(b => b.ProgramView.GetType().GetProperty("Lcd") != null)
								.Select(a => a.ProgramView.GetType().GetProperty("Lcd").GetValue(a.ProgramView)).ToList();
					if (rawValues.Count == 0)
						return false;
					if (rawValues.All(c => (bool)c))
						return true;
					if (rawValues.Any(c => (bool)c))
						return null;
					return false;
				}
				else
				{
					return false;
				}
			}
		}

		public bool DeployToggleButtonDefaultState 
		{
			get { return m_DeployToggleButtonDefaultState; }
			set
			{
				m_DeployToggleButtonDefaultState = value;
				RaisePropertyChanged("DeployToggleButtonDefaultState");
			}  
		}
		public bool WebToggleButtonDefaultState
		{
			get { return m_WebToggleButtonDefaultState; }
			set
			{
				m_WebToggleButtonDefaultState = value;
				RaisePropertyChanged("WebToggleButtonDefaultState");
			}
		}
		public bool GraphicToggleButtonDefaultState
		{
			get { return m_GraphicToggleButtonDefaultState; }
			set
			{
				m_GraphicToggleButtonDefaultState = value;
				RaisePropertyChanged("GraphicToggleButtonDefaultState");
			}
		}
		public bool TargetSpecificToggleButtonDefaultState
		{
			get { return m_TargetSpecificToggleButtonDefaultState; }
			set
			{
				m_TargetSpecificToggleButtonDefaultState = value;
				RaisePropertyChanged("TargetSpecificToggleButtonDefaultState");
			}
		}
		public bool ProgramToggleButtonDefaultState
		{
			get { return m_ProgramToggleButtonDefaultState; }
			set
			{
				m_ProgramToggleButtonDefaultState = value;
				RaisePropertyChanged("ProgramToggleButtonDefaultState");
			}
		}
		public bool LcdToggleButtonDefaultState
		{
			get { return m_LcdToggleButtonDefaultState; }
			set
			{
				m_LcdToggleButtonDefaultState = value;
				RaisePropertyChanged("LcdToggleButtonDefaultState");
			}
		}

		/// <summary>
		/// Holds the same row instances that are added to Children.
		/// </summary>
		public IObservableList<DeployManyItemView> FlatView { get; set; }
		public DeployManyResult Result { get; private set; }

		public DeployManyTool(List<Item> devices, DeployManyResult result, bool dialogAsDeploy, Item preselectedItem = null)
		{
			m_Deploy = true;

			m_Deploy = dialogAsDeploy;

			// Copied, so later changes to the caller's list do not change the rows.
			Devices = new List<Item>(devices);
			Result = result;

			m_Lookup = GlobalContext.LookupManager.GetLookup<DeployManyTool, CompositeLookup>(this, x => new CompositeLookup(), true);
			FlatView = new ObservableCollectionImpl<DeployManyItemView>();

			// The command parameter is the column key string. Its can-execute delegate always
			// returns true.
			CommandList.AddRange(new[]
			{
				new RoutedCommandModel<object>(BuildCommands.HeaderClick, delegate(object x)
				{

					#region 
					// A non-string parameter makes this cast throw; an unknown key reaches the
					// default case and changes nothing.
					switch ((string)x)
					{
						case "Lcd":
							// If any LCD value is off, every capable row is switched on, otherwise
							// all are switched off. Values [true, false] become all true, [true,
							// true] become all false, and an empty list gives -1 and takes the off
							// branch.
							if (GetCheckBoxList((string)x).IndexOf(false) != -1)
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployLcd)
									{
										// Lcd is set through each concrete view type, and views of
										// any other type are left untouched.
										if (item.ProgramView is ProgramWithLcd)
											(item.ProgramView as ProgramWithLcd).Lcd = true;
										else if (item.ProgramView is LcdOnly)
											(item.ProgramView as LcdOnly).Lcd = true;
										else if (item.ProgramView is ProgramAndLcd)
											(item.ProgramView as ProgramAndLcd).Lcd = true;
									}
								}
							}
							else
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployLcd)
									{
										if (item.ProgramView is ProgramWithLcd)
											(item.ProgramView as ProgramWithLcd).Lcd = false;
										else if (item.ProgramView is LcdOnly)
											(item.ProgramView as LcdOnly).Lcd = false;
										else if (item.ProgramView is ProgramAndLcd)
											(item.ProgramView as ProgramAndLcd).Lcd = false;
									}
								}
							}
							break;
						case "Program":
							// Same toggle as the Lcd case, for the Program property and devices
							// that can deploy programs.
							if (GetCheckBoxList((string)x).IndexOf(false) != -1)
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployProgram)
									{
										if (item.ProgramView is ProgramWithLcd)
											(item.ProgramView as ProgramWithLcd).Program = true;
										else if (item.ProgramView is ProgramOnly)
											(item.ProgramView as ProgramOnly).Program = true;
										else if (item.ProgramView is ProgramAndLcd)
											(item.ProgramView as ProgramAndLcd).Program = true;
									}
								}
							}
							else
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployProgram)
									{
										if (item.ProgramView is ProgramWithLcd)
											(item.ProgramView as ProgramWithLcd).Program = false;
										else if (item.ProgramView is ProgramOnly)
											(item.ProgramView as ProgramOnly).Program = false;
										else if (item.ProgramView is ProgramAndLcd)
											(item.ProgramView as ProgramAndLcd).Program = false;
									}
								}
							}
							break;
						case "Web":
							// Rows whose Web is null do not take part in the decision, but every
							// web-capable row is written.
							if (FlatView.Where(item => item.Web.HasValue).Select(item => item.Web.Value).ToList().IndexOf(false) != -1)
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployWeb)
										item.Web = true;
								}
							}
							else
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployWeb)
										item.Web = false;
								}
							}
							break;
						case "Graphic":
							if (FlatView.Where(item => item.Graphic.HasValue).Select(item => item.Graphic.Value).ToList().IndexOf(false) != -1)
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployGraphic)
										item.Graphic = true;
								}
							}
							else
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployGraphic)
										item.Graphic = false;
								}
							}
							break;
						case "TargetSpecific":
							if (FlatView.Where(item => item.TargetSpecific.HasValue).Select(item => item.TargetSpecific.Value).ToList().IndexOf(false) != -1)
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployTargetSpecific)
										item.TargetSpecific = true;
								}
							}
							else
							{
								foreach (var item in FlatView)
								{
									if (item.WrappedItem.CanDeployTargetSpecific)
										item.TargetSpecific = false;
								}
							}
							break;
						case "Deploy":
							// Deploy has no capability filter, so every row is switched.
							if (FlatView.Select(item => item.Deploy).ToList().IndexOf(false) != -1)
							{
								foreach (var item in FlatView)
								{
									item.Deploy = true;
								}
							}
							else
							{
								foreach (var item in FlatView)
								{
									item.Deploy = false;
								}
							}
							break;
						default:
							break;
					}
					#endregion
				},
				x => true),

			});
			// Runs last, because it fills FlatView and Result, which must already exist.
			GetModels();

		}
		/// <summary>
		/// Cast&lt;bool&gt; throws if any matching property value is not a bool. Views without the
		/// named property are left out, so the list can be shorter than FlatView.
		/// </summary>
		private List<bool> GetCheckBoxList(string property)
		{
			return FlatView.Where(a => a.ProgramView != null)
				.Where(b => b.ProgramView.GetType().GetProperty(property) != null).
				Select(a => a.ProgramView.GetType().GetProperty(property).GetValue(a.ProgramView)).AsEnumerable().Cast<bool>().ToList();
		}

		/// <summary>
		/// Each call creates new DataGridColumn objects for the given view. The row factory passes
		/// the row itself as the view model with a null model.
		/// </summary>
		public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
		{
			if (m_ColumnRules == null) InitializeColumns();

			return
				m_ColumnRules
					.Select(c => c.CreateColumn(view, r => Tuple.Create((object)null, (IViewModel)r)).Item1)
					.ToArray()
					.AsObservable();
		}

		/// <summary>
		/// The column name must match a property prefix: "Web" raises WebCheckBoxState, while a key
		/// such as "Name" raises a name no property has.
		/// </summary>
		public void RefreshCheckBoxState(string columnName)
		{
			RaisePropertyChanged(columnName + "CheckBoxState");
		}

		/// <summary>
		/// Result.DeployItems ends up in the same order as Devices, and each row view holds the
		/// result item created for it. A device listed twice gives two rows and two result items.
		/// </summary>
		private void GetModels()
		{
			foreach (var item in Devices)
			{
				var resultItem = new DeployManyResultItem(item);
				var viewModel = new DeployManyItemView(new DeployManyItemModel(item), resultItem);

				Children.Add(viewModel);
				FlatView.Add(viewModel);

				Result.DeployItems.Add(resultItem);
			}
		}
		/// <summary>
		/// True labels the dialog for deploying, false for building.
		/// </summary>
		private bool m_Deploy;
		private void InitializeColumns()
		{
			// Deploy and Name have no visibility predicate. The other four columns depend on the
			// DeployBuildDialogExpanded setting, which is read through the predicate each time it
			// is evaluated.
			m_ColumnRules = new[]
			{
				new ResourceColumnDataGridRules("DeployMany_Deploy")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("Deploy"),
					Priority = 100
				},
				new ResourceColumnDataGridRules("DeployMany_Name")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("Name"),
					Priority = 200
				},
				new ResourceColumnDataGridRules("DeployMany_Program")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("Program"),
					CellViewGenerator = delegate(object rowModel, IViewModel rowView) {
						// If rowView is not a DeployManyItemView, lineView is null and the next
						// line throws.
						var lineView = rowView as DeployManyItemView;
					    // A controller that can deploy programs gets ProgramWithLcd when it can
					    // also deploy LCD content, and ProgramOnly otherwise. ProgramView is
					    // stored before the value is copied from DeployProgram, which lets the
					    // header states find it.
					    if (lineView.WrappedItem.DeviceType == "controller" && lineView.WrappedItem.CanDeployProgram )
						{
							ProgramWithLcd programWithLcd;

							if (lineView.WrappedItem.CanDeployLcd)
							{
								programWithLcd = new ProgramWithLcd(lineView.WrappedItem);
								lineView.ProgramView = programWithLcd;
								programWithLcd.Program = lineView.WrappedItem.DeployProgram;
								return programWithLcd;
							}
							var programOnly = new ProgramOnly(lineView.WrappedItem);
							lineView.ProgramView = programOnly;
							programOnly.Program = lineView.WrappedItem.DeployProgram;
							return programOnly;
						}
					    if (lineView.WrappedItem.DeviceType == "terminal")
					    {
					        // A missing capability key reads as 0, so the terminal gets no LCD
					        // cell.
					        var capabilities = TerminalProperties.HwCapabilities.Get(lineView.WrappedItem.Device);
					        if (capabilities != null && capabilities.TryGetValue("capabilities.hmi.chardisplay.available", 0) != 0)
					        {
					            var lcdOnly = new LcdOnly(lineView.WrappedItem);
					            lineView.ProgramView = lcdOnly;
					            lcdOnly.Lcd = lineView.WrappedItem.DeployLcd;
					            return lcdOnly;
					        }
					    }

						// Devices that match neither case get no cell and keep no ProgramView, so
						// the Program and Lcd header states ignore them.
						return null;
					},
					VisibilityPredicate = () => SettingsService.Current.Settings.DeployBuildDialogExpanded,
					Priority = 700
				},
				new ResourceColumnDataGridRules("DeployMany_Web")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("Web"),
					VisibilityPredicate = () => SettingsService.Current.Settings.DeployBuildDialogExpanded,
					Priority = 800
				},
				new ResourceColumnDataGridRules("DeployMany_Graphic")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("Graphic"),
					VisibilityPredicate = () => SettingsService.Current.Settings.DeployBuildDialogExpanded,
					Priority = 900
				},
				new ResourceColumnDataGridRules("DeployMany_TargetSpecific")
				{
					Filter = null,
					Sort = null,
					ComparisonKey = Tuple.Create("TargetSpecific"),
					VisibilityPredicate = () => SettingsService.Current.Settings.DeployBuildDialogExpanded,
					Priority = 1000
				},
				
			};
		}
	}
}
