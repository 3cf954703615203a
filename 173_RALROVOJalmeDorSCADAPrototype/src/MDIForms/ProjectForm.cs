/*
 * Builds the editor window for one touchscreen project: a gadget palette, one tab per schema, and
 * property grids for the schema, the selected gadgets and their visual attributes. Either
 * constructor stores the project, fills the palette from the gadget library and an icons folder,
 * and subscribes to project events. The path-based constructor then calls LoadSchemas, which
 * creates a PanelControl per GadgetsContainer and wires its selection, edit and click events back
 * to handlers here. Those handlers keep the property grids and the properties panel title in step
 * with what is selected in the active schema.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

using RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor;
using RALROVO.JalmeDor.SCADA.Prototype.Interfaces;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using Janus.Windows.UI.Dock;
using Janus.Windows.UI.Tab;
using Janus.Windows.UI.CommandBars;
using Janus.Windows.UI.StatusBar;
using Janus.Windows.EditControls;
using Janus.Windows.ExplorerBar;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;

using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;


namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms
{
	public partial class ProjectForm : Form, IProjectForm
	{
		/// <summary>
		/// Project being edited; every schema tab wraps one of its GadgetsContainer objects.
		/// </summary>
		private TouchEditProject m_project = null;
		private MainForm m_parrentForm = null;
		
		/// <summary>
		/// Panel whose schema display gets focus back after a selection finishes.
		/// </summary>
		private PanelControl m_ActivePanel = null;
		/// <summary>
		/// Turns true only as the last real step of the first constructor, so it stays false while
		/// construction is still running.
		/// </summary>
		private bool m_projectLoadedOK = false;

		/// <summary>
		/// Starts false in the constructor.
		/// </summary>
		private bool m_showLayers;

		/// <summary>
		/// Default location for the touchscreen configuration file, derived from the project path
		/// in the constructor.
		/// </summary>
		private string lastSavedConfigFile;

		private IContainer components;
		private OpenFileDialog openFileDialog1;
		private UIPanelManager uiPanelManager1;
		private UIPanel uiGadgetsPanel;
		private UIPanelInnerContainer uiGadgetsPanelContainer;
		private UIPanel uiPropertiesPanlel;
		private UIPanelInnerContainer uiPropertiesPanlelContainer;
		private PropertyGrid pgExistingGadgetProp;
		private UITab uiTabSchemas;
		private UIPanel uiPanelSchemProps;
		private UIPanelInnerContainer uiPanelSchemPropsContainer;
		private PropertyGrid pgSchemaProperties;
		private UIPanelGroup uiPanelGroup2;
		private UICommandManager uiCommandManager1;
		private UIRebar TopRebar1;
		private UICommandBar mainMenu;
		private UIRebar BottomRebar1;
		private UIRebar LeftRebar1;
		private UIRebar RightRebar1;
		private UICommand cmFile;
		private UICommand cmNew;
		private UICommand cmPanel1;
		private UICommand cmPanel;
		private UICommand cmTestTouchScreen;
		private UICommand cmSave;
		private UICommand cmCloseProject;
		private UICommand cmEdit;
		private UICommand cmCut1;
		private UICommand cmCopy1;
		private UICommand cmPaste1;
		private UICommand cmDelete1;
		private UICommand Separator1;
		private UICommand cmCopy;
		private UICommand cmPaste;
		private UICommand cmCut;
		private UICommand cmSelectAll;
		private UICommand cmDelete;
		private UICommand lbAlign;
		private UICommand cmLefts;
		private UICommand cmCenters;
		private UICommand cmRights;
		private UICommand cmTops;
		private UICommand cmMiddles;
		private UICommand cmBottoms;
		private UICommand lbMakeSameSize;
		private UICommand cmWidth;
		private UICommand cmHeight;
		private UICommand cmBooth;
		private UICommand lbHorizontalSpacing;
		private UICommand cmHSMakeEqual;
		private UICommand cmHSIncrease;
		private UICommand cmHSDecrease;
		private UICommand lbVerticalSpacing;
		private UICommand cmVSMakeEqual;
		private UICommand cmVSIncrease;
		private UICommand cmVSDecrease;
		private UICommand cmFile1;
		private UICommand cmEdit1;
		private UICommand cmFormat;
		private UICommand cmFormat1;
		private UICommand cmHorizontalSpacing1;
		private UICommand cmVerticalSpacing1;
		private UICommand Separator3;
		private UICommand Separator4;
		private UICommand cmHorizontalSpacing2;
		private UICommand cmVerticalSpacing2;
		private UICommand cmHorizontalSpacing3;
		private UICommand cmVerticalSpacing3;
		private UICommand cmHorizontalSpacing4;
		private UICommand cmVerticalSpacing4;
		private UICommand cmVerticalSpacing5;
		private UICommand cmHorizontalSpacing5;
		private UICommand cmVerticalSpacing6;
		private UICommand cmHSIncrease2;
		private UICommand cmHSDecrease2;
		private UICommand cmCenters2;
		protected internal UICommandBar openSaveToolBar;
		private UICommandBar alignToolBar;
		private UICommand cmLefts2;
		private UICommand cmCenters3;
		private UICommand cmRights2;
		private UICommand Separator5;
		private UICommand cmTops2;
		private UICommand cmMiddles2;
		private UICommand cmBottoms2;
		private UICommandBar sizeToolBar;
		private UICommand cmWidth2;
		private UICommand cmHeight2;
		private UICommand cmBooth2;
		private UICommandBar hSToolBar;
		private UICommandBar vSToolBar;
		private UICommand cmHSMakeEqual2;
		private UICommand cmHSIncrease3;
		private UICommand cmHSDecrease3;
		private UICommand cmVSMakeEqual2;
		private UICommand cmVSIncrease2;
		private UICommand cmVSDecrease2;
		private UICommand cmSave3;
		private UICommand cmZoomIn;
		private UICommand cmZoomOut;
		private UICommandBar viewToolBar;
		private UICommand cmZoomIn1;
		private UICommand cmZoomOut1;
		private UICommand cmClosePanel;
		private UICommand cmProjectProperties;
		private UICommand cmProjectProperties1;
		private UICommand cmProjectProperties2;
		private UICommand cmProjectProperties3;
		private UICommand cmProjectProperties4;
		private UICommand cmProjectProperties5;
		private OpenFileDialog openFileDialog2;
		private UICommand cmAddExistingProject;
		private UICommand cmAddExistingProject1;
		private UICommand cmAddExistingProject2;
		private UICommand cmExportToWeb;
		private UICommand cmExportToWeb1;
		private FolderBrowserDialog folderBrowserDialog1;
		private UICommand cmPanel2;
		private UICommand cmAlign1;
		private UICommand Separator2;
		private UICommand cmLefts1;
		private UICommand cmCenters1;
		private UICommand cmRights1;
		private UICommand Separator6;
		private UICommand cmTops1;
		private UICommand cmMiddles1;
		private UICommand cmBottoms1;
		private UICommand Separator7;
		private UICommand cmMakeSameSize1;
		private UICommand Separator8;
		private UICommand cmWidth1;
		private UICommand cmHeight1;
		private UICommand cmBooth1;
		private UICommand Separator9;
		private UICommand cmHorizontalSpacing6;
		private UICommand Separator10;
		private UICommand cmHSMakeEqual1;
		private UICommand cmHSIncrease1;
		private UICommand cmHSDecrease1;
		private UICommand Separator11;
		private UICommand cmVerticalSpacing7;
		private UICommand Separator12;
		private UICommand cmVSMakeEqual1;
		private UICommand cmVSIncrease1;
		private UICommand cmVSDecrease1;
		private UICommandBar copyPasteToolBar;
		private UICommand cmCut2;
		private UICommand cmCopy2;
		private UICommand cmPaste2;
		private UICommand cmDelete2;
		private UIPanel uiValueCollectionProps;
		private UIPanelInnerContainer uiValueCollectionPropsContainer;
		private PropertyGrid pgVisualAttributes;
		private UIPanelGroup uiPanelGroup1;
		private UICommand cmHSremove;
		private UICommand cmHSremove1;
		private UICommand cmVSremove1;
		private UICommand cmVSremove;
		private UICommand cmHSremove2;
		private UICommand cmVSremove2;
		private UICommand cmHSremove3;
		private UICommand cmVSremove3;
		private UICommand cmSelection;
		private UICommand cmSelection1;
		private UICommand cmInvert;
		private UICommand cmInvert1;
		private UICommand cmClear1;
		private UICommand cmClear;
		private UICommand Separator13;
		private UICommand cmGadgetList1;
		private UICommand cmGadgetList;
		private UICommand cmSelectAll2;
		private UICommand Separator14;
		private UICommand cmShowLayers1;
		private UICommand cmShowLayers;
		private UICommand cmView;
		private UICommand cmView1;
		private UICommand cmZoomIn2;
		private UICommand cmZoomOut2;
		private UICommand Separator15;
		private UICommand cmShowLayers2;
		private UICommandBar selectionToolBar;
		private UICommand cmInvert2;
		private UICommand cmClear2;
		private UICommand cmSelectAll3;
		private UICommand Separator16;
		private UICommand cmGadgetList2;
		private ListView lvGadgets;
		private UICommand cmAlarmsConfiguration;
		private UICommand cmProjectAlarmsConfiguration1;
		private UICommand cmNew1;
		private UICommand cmAddExistingProject3;
		private UICommand cmSave1;
		private UICommand cmTestTouchScreen1;
		private UICommand cmClosePanel1;
		private UICommand cmCloseProject1;
		private UICommand cmProjectProperties6;
		private UICommand cmProjectAlarmsConfiguration2;
		private UICommand cmConnectAndRetrieveVariables;
		private UICommand cmConnectAndRetrieveVariables1;
		private UICommand cmConnectAndRetrieveVariables2;
		private UICommand cmConnectAndRetrieveVariables3;
		private ImageList gadgetsImageList;
		private UICommand cmExportToWeb3;
		private UICommand cmExportToMiniWeb;
		private UICommand cmExportToWeb4;
		private UICommand cmExportToMiniWeb1;
		private UICommand cmExportToWeb5;
		private UICommand cmExportToMiniWeb2;
		private UICommand cmExportToWeb6;
		private UICommand cmExportToMiniWeb3;
		private UICommand cmDuplicatePanel;
		private UICommand cmDuplicatePanel1;
		private UICommand cmRenameVariables;
		private UICommand cmRenameVariables1;
		private UICommand cmSaveAs1;
		private UICommand cmSaveAs;
		private SaveFileDialog saveFileDialog1;
		private UICommand cmZoom;
		private UICommand cmZoom2;
		private UICommand cmZoom1;
		private UICommand cmZoom3;
		private UICommand cmFitToWidth;
		private UICommand cmFitToHeight;
		private UICommand cmFitToWidth1;
		private UICommand cmFitToHeight1;
		private UICommand Separator17;
		private UICommand cmFitToWidth2;
		private UICommand cmFitToHeight2;
		private UICommand Separator18;
		private UICommand cmFitToWidth3;
		private UICommand cmFitToHeight3;
		private UICommand Separator19;
		private UICommand cmExportToWeb2;
		private UICommand cmExportConfigFile1;
		private UICommand cmExportConfigFile;
		private UICommand cmTouchscreenConfiguration;
		private UICommand cmTouchscreenConfiguration1;

		/// <summary>
		/// The setter swaps the project reference only; it does not rewire events or rebuild the
		/// schema tabs.
		/// </summary>
		public TouchEditProject Project
		{
			get
			{
				return m_project;
			}
			set
			{
				m_project = value;
			}
		}
		
		public bool ProjectLoadedOK
		{
			get
			{
				return m_projectLoadedOK;
			}
		}

		/// <summary>
		/// Steps run in a fixed order: designer controls and menus first, then the project is
		/// stored before FillGadgets and the event hookups that read it, and the loaded flag is set
		/// last. Schema tabs are not created here; the path constructor adds them with LoadSchemas.
		/// </summary>
		public ProjectForm(TouchEditProject project)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			CreateProjectFormName(project);

			InitializeMenus();
		

			this.m_project = project;
			FillGadgets();

			// Each schema tab gets a close button, and closing it goes through uiTab1_ClosingTab
			// for confirmation.
			this.uiTabSchemas.ShowCloseButton = true;
			this.uiTabSchemas.ClosingTab += new TabCancelEventHandler(uiTab1_ClosingTab);
			
			
			// Fetching variables from a connection counts as a project change, so the form is
			// marked as modified.
			this.m_project.VariableSelectorDialog.VariablesConnectionsContainer.VariablesRetrieved += new VariablesConnection.VariablesRetrievedHandler(VariablesConnectionsContainer_VariablesRetrieved);
			// The folder picker opens at the desktop.
			folderBrowserDialog1.RootFolder =  Environment.SpecialFolder.Desktop;

			// With KeyPreview off, key presses go straight to the focused control instead of to
			// the form first.
			this.KeyPreview = false;

			// the project is not changed
			ProjectNotChanged();
			// ProjectNotChanged is called just above, so a freshly opened form starts out
			// unmodified.
			m_projectLoadedOK = true;

			this.m_showLayers = false;

			if(m_project != null)
			{
				// Lets the project ask this form to select a gadget, which SelectGadget then looks
				// for in every schema tab.
				m_project.OnGadgetSelectRequest += new TouchEditProject.SelectGadgetDelegate(SelectGadget);
				// The touchscreen config file path defaults to a file inside the project folder.
				// For example, a project at C:\P gives C:\P\alvotix_touchscreen.config.
				this.lastSavedConfigFile = m_project.Path + Path.DirectorySeparatorChar + "alvotix_touchscreen.config";
			}

			// hide the configuration for BigTouch
			this.cmTouchscreenConfiguration.Visible = Janus.Windows.UI.InheritableBoolean.False;
		}

		private void VariablesConnectionsContainer_VariablesRetrieved()
		{
			ProjectChanged();
		}

		/// <summary>
		/// Loads the project from XML, runs the main constructor, then builds one tab per schema of
		/// the loaded project.
		/// </summary>
		public ProjectForm(string path) : this(TouchEditProject.LoadFromXML(path))
		{
			LoadSchemas(m_project.Schemas);
		}
		

		/// <summary>
		/// Invalidating with true repaints the form and all its child controls.
		/// </summary>
		private void pgNewGadget_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			this.Invalidate(true);
		}

		/// <summary>
		/// Fills the palette with one item per library gadget. Icons come from an "icons" folder
		/// beside the running assembly, and each file is copied into the image list in the order
		/// Directory.GetFiles returns it. Any error, including a file count that differs from the
		/// gadget count, shows a message and switches the list to plain List view. The gadget items
		/// are still added in that case.
		/// </summary>
		private void FillGadgets()
		{
			lvGadgets.Items.Clear();
			LibraryManipulation lib = new LibraryManipulation();
			try
			{
				// For an assembly in C:\App this gives C:\App\icons.
				String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "icons";
				String[] icons_files = Directory.GetFiles(path);
				// if there is not the same number of icon files as the number of gadgets
				if (icons_files.Length != lib.Gadgets.Count)
				{
					// The throw routes a count mismatch into the same catch block that handles
					// unreadable files. For example, 12 icon files for 13 gadgets shows the error
					// message.
					throw new Exception();
				}

				foreach (String s in icons_files)
				{
					using (Stream stream = File.OpenRead(s))
					using (Image image = Image.FromStream(stream))
					{
						// Copying into a new Bitmap separates the stored image from the stream, so
						// disposing the stream and the temporary Image afterwards does not affect
						// it.
						gadgetsImageList.Images.Add(new Bitmap(image));
					}
				}

				// This is reached only if every icon loaded; on failure no image list is attached.
				lvGadgets.LargeImageList = gadgetsImageList;
			}
			catch (Exception)
			{
				MessageBox.Show("Invalid or missing file(s) in /icons directory.", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
				lvGadgets.View = View.List;
			}


			foreach(GadgetDescription gd in lib.Gadgets)
			{
				lvGadgets.Items.Add(new ListViewGadgetDescription(gd));
			}
		}



		/// <summary>
		/// Asks for confirmation before a schema tab closes. Yes removes the GadgetsContainer of
		/// the currently selected tab from the project's schemas. No cancels the close, so the tab
		/// and its schema both remain.
		/// </summary>
		private void uiTab1_ClosingTab(object sender, TabCancelEventArgs e)
		{
			DialogResult result = MessageBox.Show("Are you sure?", MainForm.APPLICATION_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			switch (result)
			{
				case DialogResult.Yes:
					this.m_project.Schemas.Remove(((UiTabPanel)this.uiTabSchemas.SelectedTab).Panel.GadgetsContainer);
					break;

				case DialogResult.No:
					e.Cancel = true;
					break;
			}
		}

		/// <summary>
		/// Disposes the closed page together with the controls it holds.
		/// </summary>
		private void uiTab1_TabClosed(object sender, TabEventArgs e)
		{
			e.Page.Dispose();
		}

		/// <summary>
		/// A null sender is ignored. Otherwise it must implement IVisualAttributes, or the cast
		/// throws InvalidCastException. Both grids are expanded so every property is visible at
		/// once.
		/// </summary>
		private void panelControl_GadgetEdited(GadgetBase sender)
		{
			if (sender != null)
			{
				pgExistingGadgetProp.SelectedObject = sender;
				pgExistingGadgetProp.ExpandAllGridItems();
				pgVisualAttributes.SelectedObjects = ((IVisualAttributes)sender).VisualAttributesList.ToArray();
				pgVisualAttributes.ExpandAllGridItems();
			}
		}

		/// <summary>
		/// Redraws the gadget property grid so position values moved on the canvas are shown again.
		/// </summary>
		private void panelControl_GadgetMoved()
		{
			pgExistingGadgetProp.Invalidate();
		}

		/// <summary>
		/// A click on empty canvas shows the schema properties panel and clears both gadget grids,
		/// so no stale selection stays editable.
		/// </summary>
		private void panelControl_BackgroundSingleClicked(GadgetBase sender)
		{
			uiPanelGroup2.SelectedPanel = uiPanelSchemProps;
			pgExistingGadgetProp.SelectedObject = null;
			uiPropertiesPanlel.Text = "Gadgets Properties";
			uiPropertiesPanlel.Refresh();
			pgVisualAttributes.SelectedObject = null;
		}

		/// <summary>
		/// The properties panel title shows the gadget name only when exactly one gadget is
		/// selected. Any other count, zero included, shows "Multiple Selection". After filling both
		/// grids, focus goes back to the schema so keyboard commands act on the canvas rather than
		/// on the grids.
		/// </summary>
		private void panelControl_GadgetSelectionFinished(GadgetsContainer gadgets)
		{
			if(gadgets.Count == 1)
			{
				this.uiPropertiesPanlel.Text = gadgets[0].ToString();
				this.uiPropertiesPanlel.Refresh();
			}
			else
			{
				this.uiPropertiesPanlel.Text = "Multiple Selection";
				this.uiPropertiesPanlel.Refresh();
			}
			// The grid takes an array, and with several objects it shows only the properties they
			// share.
			this.pgExistingGadgetProp.SelectedObjects = gadgets.ToArray();
			this.pgExistingGadgetProp.ExpandAllGridItems();

			this.pgVisualAttributes.SelectedObjects = gadgets.GadgetsVisualAttributesList.ToArray();
			this.pgVisualAttributes.ExpandAllGridItems();

			this.uiPanelGroup2.SelectedPanel = this.uiGadgetsPanel;
			
			((UiTabPanel)this.uiTabSchemas.SelectedTab).Panel.Select();
			this.m_ActivePanel.SchemaDisplay.Select();
		}

		/// <summary>
		/// Looks for the gadget in every schema tab and adds its canvas object to the existing
		/// selection, without clearing anything already selected. Within a tab the search stops at
		/// the first panel that contains the gadget, but the other tabs are still checked.
		/// </summary>
		private void SelectGadget(GadgetBase gadget)
		{
			foreach (object tabPage in this.uiTabSchemas.Controls)
			{
				// Any exception raised while scanning a tab is caught, and the scan moves on to
				// the next tab.
				try
				{
					if (tabPage is UiTabPanel)
					{
						foreach (object child in (tabPage as UiTabPanel).Controls)
						{
							PanelControl panel = child as PanelControl;
							if (panel.GadgetsContainer.Contains(gadget))
							{
								panel.SchemaDisplay.Selection.Add(gadget.GoObject);
								break;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The argument is only tested for null. When it is not null, every PanelControl on every
		/// tab redraws its schema from its own container.
		/// </summary>
		public void RefreshSchemas(SchemasContainer schemas_container)
		{
			if (schemas_container != null)
			{
				foreach (UITabPage tabPage in this.uiTabSchemas.TabPages)
				{
					foreach (Control c in tabPage.Controls)
					{
						if (c is PanelControl)
						{
							(c as PanelControl).SchemaDisplay.RefreshSchema();
						}
					}
				}
			}
		}

		/// <summary>
		/// A null container leaves the tabs unchanged. Otherwise the schema displays of the
		/// existing tabs are disposed and the pages cleared before new ones are built, so the tabs
		/// match the container's order. Any container that is not null, even an empty one, clears
		/// the existing tabs first.
		/// </summary>
		public void LoadSchemas(SchemasContainer schemas_container)
		{
			if (schemas_container != null)
			{
				// Clear tab pages
				if (this.uiTabSchemas.TabPages.Count > 0)
				{
					foreach (UITabPage tabPage in this.uiTabSchemas.TabPages)
					{
						foreach (Control c in tabPage.Controls)
						{
							if (c is PanelControl)
							{
								(c as PanelControl).SchemaDisplay.Dispose();
							}
						}
					}
					this.uiTabSchemas.TabPages.Clear();
				}

				// Fill tab pages using schemas_container
				foreach (GadgetsContainer gadgetsContainer in schemas_container)
				{
					// The form is passed in so the panel can reach the editor that owns it.
					PanelControl panelControl = new PanelControl(gadgetsContainer, this);
					panelControl.Dock = DockStyle.Fill;
					// These subscriptions are what keep the property grids and panel title in step
					// with the canvas. A panel created without them would still draw but never
					// update the grids.
					panelControl.BackgroundSingleClicked += new SchemaDisplayEventHandler(panelControl_BackgroundSingleClicked);
					panelControl.GadgetEdited += new SchemaDisplayGadgetEdited(panelControl_GadgetEdited);
					panelControl.GadgetSelectionFinished += new SchemaDisplaySelectionEventHandler(panelControl_GadgetSelectionFinished);
					panelControl.GadgetSingleClicked += new SchemaDisplayEventHandler(panelControl_GadgetSingleClicked);

					panelControl.SchemaDisplay.ObjectDoubleClicked += new Northwoods.Go.GoObjectEventHandler(SchemaDisplay_ObjectDoubleClicked);

					UiTabPanel uiTabPanel = new UiTabPanel(panelControl);
					
					// The back-reference is set before the panel is added to the tab, so it is
					// already in place when the page joins the tab control.
					panelControl.ParrentUITabPage = uiTabPanel;

					uiTabPanel.Controls.Add(panelControl);
					uiTabSchemas.TabPages.Add(uiTabPanel);
				}
			}
		}
	}
}
