/*
 * Models a dialog for deploying to several devices at once and the result it fills.
 * DeployManyDialog creates an empty DeployManyResult and hands it, with the device list, to a
 * DeployManyTool. Each device is described by a DeployManyItemModel, which reads the device's
 * hardware capabilities and stored deploy flags. A DeployManyItemView copies those capabilities
 * into a DeployManyResultItem and writes every later checkbox change straight into it, asking its
 * parent tool to refresh checkbox state. Program and text-display choices live in one of four
 * ProgramView subclasses, and the item view re-subscribes to their changes whenever ProgramView is
 * replaced, so the result is always current without a commit step.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.ApplicationModel.Navigation;
using RALROVO.ApplicationModel.Infrastructure.Modules;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Infrastructure.Components;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Navigation;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.DeployDialog
{
	public class DeployManyDialog : DialogLogicBase<DeployManyResult>
	{

		/// <summary>
		/// Raises a change notification so bindings pick up the tool that the constructor creates.
		/// </summary>
		private DeployManyTool m_DeployManyTool;
		public DeployManyTool DeployManyTool
		{
			get
			{
				return m_DeployManyTool;
			}
			protected set
			{
				m_DeployManyTool = value;
				RaisePropertyChanged("DeployManyTool");
			}
		}

		public List<Item> Devices { get; set; }

		/// <summary>
		/// The setter writes through to Result, which the constructor creates first, so the flag
		/// reaches the dialog result as soon as it is toggled.
		/// </summary>
		private bool m_OnlineChanges;
		public bool OnlineChanges
		{
			get { return m_OnlineChanges; }
			set
			{
				m_OnlineChanges = value;
				this.Result.OnlineChanges = value;
				RaisePropertyChanged("OnlineChanges");
			}
		}

		/// <summary>
		/// Seeded from the shared settings when the dialog is created; the setter writes back, so
		/// the next deploy dialog opens expanded or collapsed the same way.
		/// </summary>
		private bool m_DialogExpanded = SettingsService.Current.Settings.DeployBuildDialogExpanded;
		public bool DialogExpanded
		{
			get { return m_DialogExpanded; }
			set
			{
				m_DialogExpanded = value;
				SettingsService.Current.Settings.DeployBuildDialogExpanded = value;
				RaisePropertyChanged("DialogExpanded");
			}
		}

		private bool m_DialogAsDeploy;
		public bool DialogAsDeploy
		{
			get { return m_DialogAsDeploy; }
			set { m_DialogAsDeploy = value; }
		}

		/// <summary>
		/// Result has to exist before DeployManyTool is built, because the tool is handed that same
		/// instance and the item views fill it in place. HasResult is set at once, so the dialog
		/// counts as having a result even if the user changes nothing.
		/// </summary>
		public DeployManyDialog(List<Item> devices, bool dialogAsDeploy, bool useLastSettings = true)
		{
			this.Result = new DeployManyResult();

			this.Devices = devices;
			this.DialogAsDeploy = dialogAsDeploy;

			this.DeployManyTool = new DeployManyTool(devices, this.Result, dialogAsDeploy);
			HasResult = true;
		}


	}

	/// <summary>
	/// Holds one device's capabilities and stored deploy flags. If the device has no hardware
	/// capabilities, every flag keeps its default of false, so the device can neither be deployed
	/// nor preselected.
	/// </summary>
	public class DeployManyItemModel
	{
		public Item Device { get; set; }
		public string DeviceType { get { return Device == null ? string.Empty : Device.TypeId; } }

		public string Name { get; set; }
		public bool CanDeploy { get; set; }
		public bool Deploy { get; set; }
		public bool CanDeployProgram { get; set; }
		public bool DeployProgram { get; set; }
		public bool CanDeployLcd { get; set; }
		public bool DeployLcd { get; set; }
		public bool CanDeployWeb { get; set; }
		public bool DeployWeb { get; set; }
		public bool CanDeployGraphic { get; set; }
		public bool DeployGraphic { get; set; }
		public bool CanDeployTargetSpecific { get; set; }
		public bool DeployTargetSpecific { get; set; }

		public DeployManyItemModel(Item device)
		{
			Name = ItemProperties.NameProperty.Get(device);
			Device = device;

			// Each capability entry is compared with 0, so any nonzero value turns the matching
			// CanDeploy flag on.
			var hw = TerminalProperties.HwCapabilities.Get(device);
			if (hw != null)
			{
				CanDeploy = true;

				// Program deployment depends only on the type id: only "controller" devices
				// qualify, whatever their capabilities say.
				CanDeployProgram = device.TypeId == "controller";
				CanDeployLcd = hw.TryGetValue("capabilities.hmi.chardisplay.available", 0) != 0;
				CanDeployWeb = hw.TryGetValue("capabilities.hmi.web.available", 0) != 0;
				CanDeployGraphic = hw.TryGetValue("capabilities.hmi.graphicaldisplay.available", 0) != 0;
				CanDeployTargetSpecific = hw.TryGetValue("capabilities.hmi.dptable.available", 0) != 0;

				// The stored choices are read even where the capability is missing;
				// DeployManyItemView masks them with the Can flags before they reach the result.
				Deploy = DeployProperties.Deploy.Get(device);
				DeployProgram = DeployProperties.DeployProgram.Get(device);
				DeployLcd = DeployProperties.DeployTextMenu.Get(device);

				DeployGraphic = DeployProperties.DeployGraphics.Get(device);
				DeployWeb = DeployProperties.DeployWeb.Get(device);
				DeployTargetSpecific = DeployProperties.DeployTargetSpecific.Get(device);
			}
		}
	}

	/// <summary>
	/// View model for one device row. It keeps its DeployManyResultItem in step with the row's
	/// checkboxes, and with the active ProgramView, through OnPropertyChanged.
	/// </summary>
	public class DeployManyItemView : ModelViewModel<DeployManyItemModel>, ISelectable, IChild<DeployManyTool>
	{

		public string Name { get { return WrappedItem.Name; } }

		private bool m_Deploy;
		public bool Deploy
		{
			get { return m_Deploy; }
			set
			{
				m_Deploy = value;
				RaisePropertyChanged("Deploy");
			}
		}

		private bool? m_Web;
		public bool? Web
		{
			get
			{
				return m_Web;
			}
			set
			{
				m_Web = value;
				RaisePropertyChanged("Web");
			}
		}

		private bool? m_Graphic;
		public bool? Graphic
		{
			get
			{
				return m_Graphic;
			}
			set
			{
				m_Graphic = value;
				RaisePropertyChanged("Graphic");
			}
		}

		private bool? m_TargetSpecific;
		public bool? TargetSpecific
		{
			get
			{
				return m_TargetSpecific;
			}
			set
			{
				m_TargetSpecific = value;
				RaisePropertyChanged("TargetSpecific");
			}
		}

		private ProgramView m_ProgramView;
		public ProgramView ProgramView
		{
			get { return m_ProgramView; }
			set
			{
				m_ProgramView = value;
				RaisePropertyChanged("ProgramView");
			}
		}

		public IParentInfo<DeployManyTool> ParentInfo { get; set; }


		/// <summary>
		/// Created on first access to Value, which also registers this row as "ISelectable"
		/// together with its model.
		/// </summary>
		private Lazy<LookupBase> m_Lookup;
		private DeployManyResultItem m_ResultItem;
		private IDisposable m_ProgramViewChangedSubscription;



		/// <summary>
		/// Order matters here. ParentInfo and m_ResultItem must be set before the
		/// Deploy/Web/Graphic/TargetSpecific assignments below, because each assignment runs
		/// OnPropertyChanged, which writes into m_ResultItem and reads ParentInfo.Parent.
		/// </summary>
		public DeployManyItemView(DeployManyItemModel model, DeployManyResultItem resultItem)
			: base("default", model)
		{
			ParentInfo = new ParentInfo<DeployManyTool>();

			resultItem.CanDeploy = model.CanDeploy;
			resultItem.CanDeployGraphic = model.CanDeployGraphic;
			resultItem.CanDeployLcd = model.CanDeployLcd;
			resultItem.CanDeployProgram = model.CanDeployProgram;
			resultItem.CanDeployWeb = model.CanDeployWeb;
			resultItem.CanDeployTargetSpecific = model.CanDeployTargetSpecific;

			m_ResultItem = resultItem;

			m_Lookup = new Lazy<LookupBase>(() =>
			{
				var lookup = GlobalContext.LookupManager.GetLookup(this);
				lookup.SetValue("ISelectable", this, WrappedItem);
				return lookup;
			});

			Deploy = model.Deploy;
			// A missing capability leaves the value null, and OnPropertyChanged then skips it.
			// Example: CanDeployWeb false gives Web null, and DeployWeb in the result stays false.
			Web = model.CanDeployWeb ? new bool?(model.DeployWeb) : null;
			Graphic = model.CanDeployGraphic ? new bool?(model.DeployGraphic) : null;
			TargetSpecific = model.CanDeployTargetSpecific ? new bool?(model.DeployTargetSpecific) : null;

			// Program and Lcd are written to the result directly because their checkboxes belong
			// to ProgramView, which is assigned later from outside this constructor.
			m_ResultItem.DeployProgram = model.CanDeployProgram ? model.DeployProgram : false;
			m_ResultItem.DeployLcd = model.CanDeployLcd ? model.DeployLcd : false;

			// Initialize command list
			CommandList.AddRange();
		}

		/// <summary>
		/// Routes each changed checkbox into the result item and, once a parent is attached, asks
		/// the parent to recompute its checkbox state.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			//Forward the Deploy flag to the result
			if (propertyName == "Deploy")
			{
				m_ResultItem.Deploy = this.Deploy;
				// Parent stays null until the tool attaches this row, for example while the
				// constructor sets the initial values.
				if (ParentInfo.Parent != null)
					ParentInfo.Parent.RefreshCheckBoxState(propertyName);
			}

			//Bind [Program, Lcd]
			if (propertyName == "ProgramView")
			{
				// Drops the handler on the previous view, so a replaced ProgramView no longer
				// writes into the result item.
				if (m_ProgramViewChangedSubscription != null)
					m_ProgramViewChangedSubscription.Dispose();

				var currentView = this.ProgramView;

				// The handler tests the view's concrete type. Only Program and Lcd changes update
				// the result, but every property change of the view triggers a parent refresh.
				m_ProgramViewChangedSubscription = currentView.AddPropertyChangedHandler((ProgramView programView, string propName) =>
				{
					//program only
					if (programView is ProgramOnly)
					{
						var current = programView as ProgramOnly;
						if (propName == "Program")
						{
							m_ResultItem.DeployProgram = current.Program.Value;
						}
						if (ParentInfo.Parent != null)
							ParentInfo.Parent.RefreshCheckBoxState(propName);
					}

					//lcd only
					if (programView is LcdOnly)
					{
						var current = programView as LcdOnly;
						if (propName == "Lcd")
						{
							m_ResultItem.DeployLcd = current.Lcd.Value;
						}
						if (ParentInfo.Parent != null)
							ParentInfo.Parent.RefreshCheckBoxState(propName);
					}

					//program with lcd
					if (programView is ProgramWithLcd)
					{
						// ProgramWithLcd keeps both values equal, so one checkbox change raises
						// both "Program" and "Lcd", and both result flags are written in turn.
						var current = programView as ProgramWithLcd;

						switch (propName)
						{
							case "Program":
								{
									m_ResultItem.DeployProgram = current.Program.Value;
									break;
								}
							case "Lcd":
								{
									m_ResultItem.DeployLcd = current.Lcd.Value;
									break;
								}
						}
						if (ParentInfo.Parent != null)
							ParentInfo.Parent.RefreshCheckBoxState(propName);
					}

					//program and lcd
					if (programView is ProgramAndLcd)
					{
						var current = programView as ProgramAndLcd;

						switch (propName)
						{
							case "Program":
								{
									m_ResultItem.DeployProgram = current.Program.Value;
									break;
								}
							case "Lcd":
								{
									m_ResultItem.DeployLcd = current.Lcd.Value;
									break;
								}
						}
						if (ParentInfo.Parent != null)
							ParentInfo.Parent.RefreshCheckBoxState(propName);
					}
				}, string.Empty);

				// Returns early because a "ProgramView" change matches none of the checks below.
				return;
			}

			//Web
			if (propertyName == "Web" && WrappedItem.CanDeployWeb)
			{
				m_ResultItem.DeployWeb = Web.Value;
				if (ParentInfo.Parent != null)
					ParentInfo.Parent.RefreshCheckBoxState(propertyName);
			}

			//Graphic
			if (propertyName == "Graphic" && WrappedItem.CanDeployGraphic)
			{
				m_ResultItem.DeployGraphic = Graphic.Value;
				if (ParentInfo.Parent != null)
					ParentInfo.Parent.RefreshCheckBoxState(propertyName);
			}

			//TargetSpecific
			if (propertyName == "TargetSpecific" && WrappedItem.CanDeployTargetSpecific)
			{
				m_ResultItem.DeployTargetSpecific = TargetSpecific.Value;
				if (ParentInfo.Parent != null)
					ParentInfo.Parent.RefreshCheckBoxState(propertyName);
			}
		}
	}

	/// <summary>
	/// Common base for the four layouts of the Program/Lcd choice. DeployManyItemView tells them
	/// apart by concrete type.
	/// </summary>
	public class ProgramView : ModelViewModel<DeployManyItemModel>
	{
		public ProgramView(DeployManyItemModel model) : base("default", model) { }
	}

	/// <summary>
	/// Program and Lcd mirror each other, because each setter writes both fields and raises both
	/// notifications. In the constructor the Lcd assignment runs last and therefore decides both
	/// values. Example: CanDeployProgram true and CanDeployLcd false ends with both Program and Lcd
	/// null.
	/// </summary>
	public class ProgramWithLcd : ProgramView
	{
		private bool? m_Program;
		public bool? Program
		{
			get
			{
				return m_Program;
			}
			set
			{
				m_Program = value;
				RaisePropertyChanged("Program");

				m_Lcd = value;
				RaisePropertyChanged("Lcd");
			}
		}

		private bool? m_Lcd;
		public bool? Lcd
		{
			get
			{
				return m_Lcd;
			}
			set
			{
				m_Lcd = value;
				RaisePropertyChanged("Lcd");

				m_Program = value;
				RaisePropertyChanged("Program");
			}
		}

		public ProgramWithLcd(DeployManyItemModel model)
			: base(model)
		{
			Program = model.CanDeployProgram ? true : new Nullable<bool>();
			Lcd = model.CanDeployLcd ? true : new Nullable<bool>();
		}
	}

	/// <summary>
	/// Program and Lcd are independent. Each starts checked when the device supports it, and null
	/// otherwise.
	/// </summary>
	public class ProgramAndLcd : ProgramView
	{
		private bool? m_Program;
		public bool? Program
		{
			get
			{
				return m_Program;
			}
			set
			{
				m_Program = value;
				RaisePropertyChanged("Program");
			}
		}

		private bool? m_Lcd;
		public bool? Lcd
		{
			get
			{
				return m_Lcd;
			}
			set
			{
				m_Lcd = value;
				RaisePropertyChanged("Lcd");
			}
		}

		public ProgramAndLcd(DeployManyItemModel model)
			: base(model)
		{
			Program = model.CanDeployProgram ? true : new Nullable<bool>();
			Lcd = model.CanDeployLcd ? true : new Nullable<bool>();
		}
	}

	/// <summary>
	/// Layout with only the text-display choice, which starts checked when supported and null
	/// otherwise.
	/// </summary>
	public class LcdOnly : ProgramView
	{
		private bool? m_Lcd;
		public bool? Lcd
		{
			get
			{
				return m_Lcd;
			}
			set
			{
				m_Lcd = value;
				RaisePropertyChanged("Lcd");
			}
		}

		public LcdOnly(DeployManyItemModel model)
			: base(model)
		{
			Lcd = model.CanDeployLcd ? true : new Nullable<bool>();
		}
	}

	/// <summary>
	/// Layout with only the program choice, which starts checked when supported and null otherwise.
	/// </summary>
	public class ProgramOnly : ProgramView
	{
		private bool? m_Program;
		public bool? Program
		{
			get
			{
				return m_Program;
			}
			set
			{
				m_Program = value;
				RaisePropertyChanged("Program");
			}
		}

		public ProgramOnly(DeployManyItemModel model)
			: base(model)
		{
			Program = model.CanDeployProgram ? true : new Nullable<bool>();
		}
	}

	/// <summary>
	/// Filled in place while the dialog is open: the item views write their flags into the
	/// DeployItems entries, and the dialog writes OnlineChanges.
	/// </summary>
	public class DeployManyResult
	{
		public bool OnlineChanges { get; set; }
		public List<DeployManyResultItem> DeployItems { get; set; }

		public DeployManyResult()
		{
			DeployItems = new List<DeployManyResultItem>();
		}
	}

	/// <summary>
	/// The Can flags are copied once by DeployManyItemView's constructor. The Deploy flags follow
	/// the row's checkboxes from then on.
	/// </summary>
	public class DeployManyResultItem
	{
		public string Name { get; set; }
		public Item Device { get; set; }
		public bool CanDeploy { get; set; }
		public bool Deploy { get; set; }
		public bool CanDeployProgram { get; set; }
		public bool DeployProgram { get; set; }
		public bool CanDeployLcd { get; set; }
		public bool DeployLcd { get; set; }
		public bool CanDeployWeb { get; set; }
		public bool DeployWeb { get; set; }
		public bool CanDeployGraphic { get; set; }
		public bool DeployGraphic { get; set; }
		public bool CanDeployTargetSpecific { get; set; }
		public bool DeployTargetSpecific { get; set; }

		public DeployManyResultItem(Item device)
		{
			Name = ItemProperties.NameProperty.Get(device);
			Device = device;
		}
	}
}
