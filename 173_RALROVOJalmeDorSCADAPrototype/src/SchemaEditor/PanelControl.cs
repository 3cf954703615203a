/*
 * Hosts one schema panel: a SchemaDisplay view of a GadgetsContainer, plus a status bar that shows
 * the pointer's document coordinates and the zoom. Add and delete calls keep the container and the
 * view in step. View events are re-raised as this control's own events, passing the affected
 * gadget, or a fresh container for a selection. The m_selectionInProgress flag groups many
 * selection changes into one GadgetSelectionFinished notification. Each document change is
 * forwarded to the owning ProjectForm so it can mark the project as changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.JalmeDor.SCADA.Prototype.GoComponents;
using RALROVO.JalmeDor.SCADA.Prototype.MDIForms;
using Janus.Windows.UI.Dock;
using Janus.Windows.UI.StatusBar;
using Janus.Windows.UI.Tab;
using Northwoods.Go;

namespace RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor
{
  public class PanelControl : UserControl
  {
    #region fields

    private TouchEditProject m_parrentProject;
    private GadgetsContainer m_gadgetsContainer;
    private UITabPage m_parrentUITabPage;
    private double m_panelZoom;
    private ProjectForm m_projectForm;
    /// <summary>
    /// While true, ObjectGotSelection does not raise GadgetSelectionFinished, so a batch of
    /// selection changes ends with one explicit notification.
    /// </summary>
    private bool m_selectionInProgress;

    private IContainer components;
    private UIPanelManager uiPanelManager2;
    private SchemaDisplay schemaDisplay1;
    private UIStatusBar uiStatusBar1;
    private PropertyGrid propertyGrid1;

    #endregion
    #region public methods and properties for PanelUserControl

    public static event PanelChangedEventHandler PanelChanged;

    public event SchemaDisplayEventHandler GadgetSingleClicked;

    public event SchemaDisplayEventHandler BackgroundSingleClicked;

    public event SchemaDisplayGadgetEdited GadgetEdited;

    public event SchemaDisplaySelectionEventHandler GadgetSelectionFinished;

    private void OnGadgetSingleClicked(GadgetBase sender)
    {
      if (GadgetSingleClicked != null)
        GadgetSingleClicked(sender);
    }

    private void OnBackgroundSingleClicked(GadgetBase sender)
    {
      if (BackgroundSingleClicked != null)
        BackgroundSingleClicked(sender);
    }

    private void OnGadgetEdited(GadgetBase sender)
    {
      if (GadgetEdited != null)
        GadgetEdited(sender);
    }

    private void OnGadgetSelectionFinished(GadgetsContainer gc)
    {
      if (GadgetSelectionFinished != null)
        GadgetSelectionFinished(gc);
    }

    public GadgetsContainer GadgetsContainer
    {
      get { return m_gadgetsContainer; }
      set { m_gadgetsContainer = value; }
    }

    public SchemaDisplay SchemaDisplay
    {
      get { return schemaDisplay1; }
    }

    public UITabPage ParrentUITabPage
    {
      get { return m_parrentUITabPage; }
      set { m_parrentUITabPage = value; }
    }

    /// <summary>
    /// Each selected view object is cast to BoxUI, so every selectable object must be a BoxUI.
    /// Unlike the container built in schemaDisplay1_SelectionFinished, this one has no
    /// ParentSchemas set.
    /// </summary>
    public GadgetsContainer SelectedGadgets
    {
      get
      {
        var result = new GadgetsContainer();
        foreach (GoObject gadget in schemaDisplay1.Selection)
          result.AddGadget(((BoxUI)gadget).SchemaGadget);
        return result;
      }
    }

    public GoSelection Selection
    {
      get { return schemaDisplay1.Selection; }
    }

    public string PanelName
    {
      get { return m_gadgetsContainer.PanelName; }
      set { m_gadgetsContainer.PanelName = value; }
    }

    /// <summary>
    /// Expects at least one selected object, and that object must be a BoxUI.
    /// </summary>
    public GadgetBase FirstSelectedGadget
    {
      get { return ((BoxUI) schemaDisplay1.Selection.First).SchemaGadget; }
    }

    #endregion
    #region constructor

    /// <summary>
    /// Order matters here. The controls must exist before the display is used, and IncludeToProject
    /// runs before InitializeSchemaDisplay applies the project grid. The gadgets argument must
    /// already have ParentSchemas with a ParentProject.
    /// </summary>
    public PanelControl(GadgetsContainer gadgets, ProjectForm projectForm)
    {
      m_projectForm = projectForm;
      m_panelZoom = 1.0;
      m_parrentProject = gadgets.ParentSchemas.ParentProject;
      m_gadgetsContainer = gadgets;

      InitializeComponent();
      schemaDisplay1.IncludeToProject(gadgets);
      InitializeSchemaDisplay();

      m_gadgetsContainer.PanelNameChanged += m_active_schema_PanelNameChanged;

      schemaDisplay1.DocScaleChanged += schemaDisplay1_DocScaleChanged;
      // The project form is also told about zoom changes, next to this control's own status bar
      // update.
      schemaDisplay1.DocScaleChanged += projectForm.ZoomChanged;
      schemaDisplay1.AddSchema(gadgets);

      SetStatusBarZoomText();
    }

    private void SetStatusBarZoomText()
    {
      // Panel 1 shows the zoom; the cast truncates. For example, a DocScale of 1.25 shows "Current
      // Zoom 125%", and 0.333 shows 33%.
      uiStatusBar1.Panels[1].Text =
        string.Format("Current Zoom {0}%", (int) (schemaDisplay1.DocScale*100));
    }

    private void schemaDisplay1_DocScaleChanged(object sender, EventArgs e)
    {
      SetStatusBarZoomText();
    }

    /// <summary>
    /// Grid cells are square, one project grid unit per side. Large arrow-key moves also step one
    /// grid unit, so a keyboard nudge stays on the grid. Running after InitializeComponent, these
    /// values replace the designer's ArrowMoveLarge and HidesSelection values.
    /// </summary>
    public void InitializeSchemaDisplay()
    {
      schemaDisplay1.GridCellSize = new SizeF((float) m_parrentProject.Grid, (float) m_parrentProject.Grid);
      schemaDisplay1.ArrowMoveLarge = (float) m_parrentProject.Grid;
      schemaDisplay1.Grid.SnapDrag = GoViewSnapStyle.Jump;
      schemaDisplay1.HidesSelection = false;
      schemaDisplay1.Invalidate();
    }

    /// <summary>
    /// ParrentUITabPage must be set before the container raises PanelNameChanged, because it is
    /// used here without a null check.
    /// </summary>
    private void m_active_schema_PanelNameChanged(string panelName)
    {
      m_parrentUITabPage.Name = panelName;
      m_parrentUITabPage.Text = panelName;
      m_parrentUITabPage.Update();
    }

    /// <summary>
    /// Adds the gadget to both the model container and the view.
    /// </summary>
    public void AddGadget(GadgetBase gadget)
    {
      m_gadgetsContainer.AddGadget(gadget);
      schemaDisplay1.AddGadget(gadget);
    }

    public void AddAndSelectGadget(GadgetBase gadget)
    {
      m_gadgetsContainer.AddGadget(gadget);
      schemaDisplay1.Selection.Clear();
      schemaDisplay1.AddAndSelectGadget(gadget);
    }

    /// <summary>
    /// Only adds to the view; the gadgets in the argument are not put into m_gadgetsContainer.
    /// </summary>
    public void AddSchema(GadgetsContainer gadgetsContainer)
    {
      foreach (GadgetBase gadget in gadgetsContainer)
        schemaDisplay1.AddGadget(gadget);
    }

    /// <summary>
    /// With the flag set, the per-gadget ObjectGotSelection calls are silent. Listeners get one
    /// GadgetSelectionFinished holding all the gadgets that were added.
    /// </summary>
    public void AddAndSelectSchema(GadgetsContainer gadgetsContainer)
    {
      m_selectionInProgress = true;
      foreach (GadgetBase gadget in gadgetsContainer)
      {
        schemaDisplay1.AddAndSelectGadget(gadget);
        m_gadgetsContainer.AddGadget(gadget);
      }
      m_selectionInProgress = false;
      schemaDisplay1_SelectionFinished(this, null);
    }

    private void schemaDisplay1_ObjectDoubleClicked(object sender, GoObjectEventArgs e)
    {}

    private void schemaDisplay1_BackgroundSingleClicked(object sender, GoInputEventArgs e)
    {
      OnBackgroundSingleClicked(null);
    }

    /// <summary>
    /// Listeners get the edited gadget only when exactly one object is selected; with zero or
    /// several selected they get null.
    /// </summary>
    private void schemaDisplay1_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (schemaDisplay1.Selection.Count == 1)
        OnGadgetEdited(((BoxUI) schemaDisplay1.Selection.First).SchemaGadget);
      else
        OnGadgetEdited(null);
    }

    #endregion
    #region public methods for controling selection

    public void SelectAll()
    {
      schemaDisplay1.SelectAll();
    }

    /// <summary>
    /// Matches the exact runtime type only, so subclasses are not picked. The existing selection is
    /// kept and added to, not replaced.
    /// </summary>
    public void SelectGadgetType(GadgetBase gadgetType)
    {
      m_selectionInProgress = true;
      foreach (GadgetBase gadget in m_gadgetsContainer)
        if (gadget.GetType() == gadgetType.GetType())
          schemaDisplay1.Selection.Add(gadget.GoObject);
      schemaDisplay1_SelectionFinished(this, null);
      m_selectionInProgress = false;
    }

    /// <summary>
    /// Flips the selection state of every gadget in the container, then sends one notification for
    /// the result.
    /// </summary>
    public void InvertSelection()
    {
      m_selectionInProgress = true;
      foreach (GadgetBase gadget in m_gadgetsContainer)
      {
        if (schemaDisplay1.Selection.Contains(gadget.GoObject))
          schemaDisplay1.Selection.Remove(gadget.GoObject);
        else
          schemaDisplay1.Selection.Add(gadget.GoObject);
      }
      schemaDisplay1_SelectionFinished(this, null);
      m_selectionInProgress = false;
    }

    /// <summary>
    /// Passes focus on to the display, so keyboard input goes to the schema view.
    /// </summary>
    protected override void Select(bool directed, bool forward)
    {
      base.Select(directed, forward);
      schemaDisplay1.Select();
    }

    public void ClearSelection()
    {
      schemaDisplay1.Selection.Clear();
    }

    /// <summary>
    /// An empty selection only raises BackgroundSingleClicked. Unlocked gadgets leave the container
    /// inside the loop. Locked ones are collected, taken out of the selection after one warning,
    /// and so survive the view-side delete.
    /// </summary>
    public void DeleteSelection()
    {
      GoSelection goSelection = schemaDisplay1.Selection;

      if (goSelection.Count == 0)
      {
        OnBackgroundSingleClicked(null);
        return;
      }

      // Find the locked gadgets
      bool locked = false;
      var tmpArray = new List<GoObject>();

      foreach (GoObject goItem in goSelection)
      {
        BoxUI item = (BoxUI) goItem;
        GadgetBase gadget = item.SchemaGadget;
        if (gadget.Locked)
        {
          tmpArray.Add(goItem);
          locked = true;
        }
        else
          m_gadgetsContainer.RemoveGadget(gadget);
      }

      if (locked)
      {
        MessageBox.Show(
          "Locked objects can't be deleted.",
          MainForm.APPLICATION_NAME,
          MessageBoxButtons.OK,
          MessageBoxIcon.Information);
        foreach (GoObject obj in tmpArray)
          goSelection.Remove(obj);
      }

      schemaDisplay1.DeleteSelection(goSelection);

      // Tells listeners that nothing is selected any more.
      OnBackgroundSingleClicked(null);
    }

    private void schemaDisplay1_SelectionStarting(object sender, EventArgs e)
    {
      m_selectionInProgress = true;
    }

    /// <summary>
    /// Builds a new container of the selected gadgets, sharing ParentSchemas with this panel, and
    /// then clears the batch flag.
    /// </summary>
    private void schemaDisplay1_SelectionFinished(object sender, EventArgs e)
    {
      var result = new GadgetsContainer();
      result.ParentSchemas = m_gadgetsContainer.ParentSchemas;
      foreach (GoObject gadget in schemaDisplay1.Selection)
        result.AddGadget(((BoxUI) gadget).SchemaGadget);
      OnGadgetSelectionFinished(result);
      m_selectionInProgress = false;
    }

    private void schemaDisplay1_MouseMove(object sender, MouseEventArgs e)
    {
      Point point = new Point(e.X, e.Y);
      PointF docPoint = schemaDisplay1.ConvertViewToDoc(point);
      // The "#" format rounds to a whole number and prints nothing for zero. For example, 12.6
      // shows "13", and 0 shows an empty value.
      uiStatusBar1.Panels[0].Text = "x = " + docPoint.X.ToString("#") + ", y = " + docPoint.Y.ToString("#");
    }

    private void schemaDisplay1_MouseLeave(object sender, EventArgs e)
    {
      uiStatusBar1.Panels[0].Text = "Out of working area";
    }

    /// <summary>
    /// Fires once per object; only a change outside a batch or rubber-band selection counts as a
    /// finished selection on its own.
    /// </summary>
    private void schemaDisplay1_ObjectGotSelection(object sender, GoSelectionEventArgs e)
    {
      if (!m_selectionInProgress)
        schemaDisplay1_SelectionFinished(sender, e);
    }

    /// <summary>
    /// Re-adds the current selection so that listeners get a fresh GadgetSelectionFinished for the
    /// same set of objects.
    /// </summary>
    public void RefreshSelection()
    {
      var tmpArray = new List<GoObject>();
      foreach (GoObject gadget in schemaDisplay1.Selection)
        tmpArray.Add(gadget);
      schemaDisplay1.Selection.Clear();
      m_selectionInProgress = true;
      foreach (GoObject gadget in tmpArray)
        schemaDisplay1.Selection.Add(gadget);
      m_selectionInProgress = false;
      schemaDisplay1_SelectionFinished(this, null);
    }

    #endregion
    #region other stuff

    private void schemaDisplay1_DocumentChanged(object sender, GoChangedEventArgs e)
    {
      m_projectForm.ProjectChanged();
    }

    /// <summary>
    /// The setting is applied to the view and to each gadget's GoObject; gadgets added later are
    /// not updated here.
    /// </summary>
    internal void ShowLayers(bool showLayers)
    {
      schemaDisplay1.ShowLayers = showLayers;
      foreach (GadgetBase gadget in m_gadgetsContainer)
        gadget.GoObject.ShowLayers = showLayers;
    }

    #endregion
    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    #endregion
    #region Component Designer generated code

    /// <summary>
    /// Status bar panel 0 holds the coordinates and panel 1 the zoom, the indexes used above. The
    /// property grid starts hidden.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      UIStatusBarPanel uiStatusBarPanel1 = new UIStatusBarPanel();
      UIStatusBarPanel uiStatusBarPanel2 = new UIStatusBarPanel();
      uiPanelManager2 = new UIPanelManager(components);
      uiStatusBar1 = new UIStatusBar();
      propertyGrid1 = new PropertyGrid();
      schemaDisplay1 = new SchemaDisplay();
      ((ISupportInitialize) (uiPanelManager2)).BeginInit();
      SuspendLayout();

      uiPanelManager2.BackColorGradientAutoHideStrip = Color.FromArgb(242, 242, 242);
      uiPanelManager2.ContainerControl = this;

      uiStatusBar1.Cursor = Cursors.Arrow;
      uiStatusBar1.Location = new Point(0, 266);
      uiStatusBar1.Name = "uiStatusBar1";
      uiStatusBarPanel1.BorderColor = Color.Empty;
      uiStatusBarPanel1.Key = "";
      uiStatusBarPanel1.MinWidth = 80;
      uiStatusBarPanel1.ProgressBarValue = 0;
      uiStatusBarPanel1.Width = 120;
      uiStatusBarPanel2.BorderColor = Color.Empty;
      uiStatusBarPanel2.Key = "";
      uiStatusBarPanel2.MinWidth = 80;
      uiStatusBarPanel2.ProgressBarValue = 0;
      uiStatusBarPanel2.Width = 120;
      uiStatusBar1.Panels.AddRange(new UIStatusBarPanel[]
                                     {
                                       uiStatusBarPanel1,
                                       uiStatusBarPanel2
                                     });
      uiStatusBar1.PanelsBorderColor = SystemColors.ControlDark;
      uiStatusBar1.RightToLeft = RightToLeft.Yes;
      uiStatusBar1.Size = new Size(492, 23);
      uiStatusBar1.TabIndex = 8;

      propertyGrid1.Dock = DockStyle.Right;
      propertyGrid1.Location = new Point(200, 0);
      propertyGrid1.Name = "propertyGrid1";
      propertyGrid1.Size = new Size(292, 266);
      propertyGrid1.TabIndex = 9;
      propertyGrid1.Visible = false;

      schemaDisplay1.ArrowMoveLarge = 10F;
      schemaDisplay1.ArrowMoveSmall = 1F;
      schemaDisplay1.BackColor = Color.White;
      schemaDisplay1.BackgroundImageLayout = ImageLayout.None;
      schemaDisplay1.DisableKeys = GoViewDisableKeys.None;
      schemaDisplay1.Dock = DockStyle.Fill;
      schemaDisplay1.DragsRealtime = true;
      schemaDisplay1.HidesSelection = true;
      schemaDisplay1.Location = new Point(3, 3);
      schemaDisplay1.Name = "schemaDisplay1";
      schemaDisplay1.SelectInRectangleStyle = GoPickInRectangleStyle.SelectableOnlyContained;
      schemaDisplay1.SheetRoom = new Size(0, 0);
      schemaDisplay1.ShowHorizontalScrollBar = GoViewScrollBarVisibility.IfNeeded;
      schemaDisplay1.ShowLayers = false;
      schemaDisplay1.ShowsNegativeCoordinates = false;
      schemaDisplay1.ShowVerticalScrollBar = GoViewScrollBarVisibility.IfNeeded;
      schemaDisplay1.Size = new Size(194, 260);
      schemaDisplay1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      schemaDisplay1.TabIndex = 7;
      schemaDisplay1.Text = "schemaDisplay1";
      schemaDisplay1.ObjectGotSelection += schemaDisplay1_ObjectGotSelection;
      schemaDisplay1.PropertyChanged += schemaDisplay1_PropertyChanged;
      schemaDisplay1.SelectionFinished += schemaDisplay1_SelectionFinished;
      schemaDisplay1.DocumentChanged += schemaDisplay1_DocumentChanged;
      schemaDisplay1.MouseLeave += schemaDisplay1_MouseLeave;
      schemaDisplay1.SelectionStarting += schemaDisplay1_SelectionStarting;
      schemaDisplay1.BackgroundSingleClicked += schemaDisplay1_BackgroundSingleClicked;
      schemaDisplay1.MouseMove += schemaDisplay1_MouseMove;
      schemaDisplay1.ObjectDoubleClicked += schemaDisplay1_ObjectDoubleClicked;

      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(schemaDisplay1);
      Controls.Add(propertyGrid1);
      Controls.Add(uiStatusBar1);
      Name = "PanelControl";
      Size = new Size(492, 289);
      ((ISupportInitialize) (uiPanelManager2)).EndInit();
      ResumeLayout(false);
    }

    #endregion
  }
}
