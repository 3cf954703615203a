/*
 * Implements the schema editor's gadget editing inside the project form. It keeps the property
 * grids in step with clicks and tab changes, aligns, sizes and spaces the selected gadgets,
 * changes zoom, and loads or merges projects into schema tabs. Every layout command reads and
 * writes the Geometry of the gadgets in m_ActivePanel.SelectedGadgets, so it acts on whichever tab
 * uiTab1_SelectedTabChanged last made active, and each repaints that panel afterwards. New schemas
 * become tabs through AddNewPanel or LoadSchemas, and ProjectChanged is called after edits that
 * alter the project. Gadgets enter a schema by drag and drop from the gadget list, each carrying a
 * fresh clone of a library factory gadget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Northwoods.Go;
using RALROVO.JalmeDor;
using System.IO;
using RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor;
using RALROVO.JalmeDor.SCADA.Prototype.Dialogs;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Windows.Threading;
using RALROVO.JalmeDor.SCADA.Prototype.Interfaces;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using Janus.Windows.GridEX;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using Janus.Windows.EditControls;
using Janus.Windows.Ribbon;
using RALROVO.JalmeDor.SCADA.BasicGadgets;
using System.Drawing;
using Janus.Windows.UI.Dock;
using RALROVO.AlvoTix.Touchscreen;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess;

namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms
{
    public partial class ProjectForm : Form,IProjectForm
    {
        private void panelControl_GadgetSingleClicked(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.GadgetBase sender)
        {
            // The gadget grid is filled only when it is empty, so a single click does not replace
            // a gadget that is already shown there.
            if (pgExistingGadgetProp.SelectedObject == null)
            {
                pgExistingGadgetProp.SelectedObject = sender;
                pgExistingGadgetProp.ExpandAllGridItems();
                // After showing the gadget, the side panel group switches to the gadgets panel and
                // focus goes back to the active schema panel so further clicks and keys reach the
                // schema.
                uiPanelGroup2.SelectedPanel = this.uiGadgetsPanel;
                ((UiTabPanel)this.uiTabSchemas.SelectedTab).Panel.Select();
            }
        }

        void SchemaDisplay_ObjectDoubleClicked(object sender, Northwoods.Go.GoObjectEventArgs e)
        {
            // A double click clears both property grids, so neither of them keeps showing an
            // object from the previous selection.
            pgVisualAttributes.SelectedObject = null;
            pgExistingGadgetProp.SelectedObject = null;
        }

        private void uiTab1_SelectedTabChanged(object sender, Janus.Windows.UI.Tab.TabEventArgs e)
        {
            // Later steps cast e.Page to UiTabPanel, so nothing is done until the event carries
            // the new page.
            if (e.Page != null) // Sometimes SelectedTabChanged is called before the new tab is set
            {
                // Leaving a tab clears its gadget selection and empties both grids, so the grids
                // never show gadgets that belong to a schema that is no longer visible.
                if (e.PreviousPage != null)
                {
                    ((UiTabPanel)e.PreviousPage).Panel.Selection.Clear(); // zrusi selekciu gadgetov pri prechode na iny tab
                    pgExistingGadgetProp.SelectedObject = null;
                    pgVisualAttributes.SelectedObject = null;
                }

                // m_ActivePanel is the shared state that every edit, zoom and property method in
                // this form acts on, so it must be switched here before anything else runs.
                m_ActivePanel = ((UiTabPanel)e.Page).Panel;
                // The display background is copied from the schema's stored BackgroundColor, so
                // each tab shows its own color.
                m_ActivePanel.SchemaDisplay.BackColor = m_ActivePanel.GadgetsContainer.BackgroundColor;
                m_ActivePanel.Select();
                // ZoomChanged is called with null arguments to apply the zoom to the newly active
                // panel.
                ZoomChanged(null, null);

                // The schema grid always shows the active tab's GadgetsContainer, so edits in it
                // go to the visible schema.
                pgSchemaProperties.SelectedObject = m_ActivePanel.GadgetsContainer;
                pgSchemaProperties.ExpandAllGridItems();
            }
        }

        #region Gadget edit menu

        /// <summary>
        /// Gives every selected gadget the width of the widest one and the height of the highest
        /// one. For example, 40x10 and 20x30 both become 40x30. The two reference gadgets are
        /// looked up before the count check, and with fewer than two selected only the repaint
        /// happens.
        /// </summary>
        private void MakeTheSameSize()
        {
            GadgetBase widestGadget = m_ActivePanel.SelectedGadgets.GetWidestGadget();
            GadgetBase highestGadget = m_ActivePanel.SelectedGadgets.GetHighestGadget();

            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                double Width = widestGadget.Geometry.Width;
                double Height = highestGadget.Geometry.Height;

                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.Width = Width;
                    gadget.Geometry.Height = Height;
                }
            }
            // Invalidate(true) repaints the panel and its child controls, and RefreshSelection
            // updates the panel's selection after the geometry change. Every layout method below
            // ends the same way.
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Moves each selected gadget so that its X equals the leftmost gadget's X. Widths are not
        /// touched.
        /// </summary>
        private void AlignLefts()
        {
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                double L = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry.X;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.X = L;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        private void AlignRights()
        {
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                // The right edge is X + Width of the rightmost gadget. Each gadget is placed so
                // that its own right edge lands there. For example, with the rightmost at X 50 and
                // width 30, R is 80, and a gadget of width 20 gets X 60.
                RectangleGeometry right = m_ActivePanel.SelectedGadgets.GetRightMostGadget().Geometry;
                double R = right.X + right.Width;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.X = R - gadget.Geometry.Width;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Centers the selected gadgets horizontally on the center of the topmost gadget, not of
        /// the whole selection.
        /// </summary>
        private void AlighCenters()
        {
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                RectangleGeometry top = m_ActivePanel.SelectedGadgets.GetTopMostGadget().Geometry;
                // Example: the topmost gadget has X 10 and width 40, so LR is 30. A gadget of
                // width 20 then gets X 20.
                double LR = top.X + top.Width / 2;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.X = LR - gadget.Geometry.Width / 2;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Centers the selected gadgets vertically on the vertical center of the leftmost gadget.
        /// Only Y changes.
        /// </summary>
        private void AlignMiddles()
        {
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                RectangleGeometry left = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry;
                double UD = left.Y + left.Height / 2;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.Y = UD - gadget.Geometry.Height / 2;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        private void AlignBottoms()
        {
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                // The bottom edge is Y + Height of the bottommost gadget. Each gadget's Y is set
                // so that its own bottom edge lands on it.
                RectangleGeometry down = m_ActivePanel.SelectedGadgets.GetBottomMostGadget().Geometry;
                double D = down.Y + down.Height;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.Y = D - gadget.Geometry.Height;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Moves each selected gadget so that its Y equals the topmost gadget's Y.
        /// </summary>
        private void AlignTops()
        {
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                RectangleGeometry top = m_ActivePanel.SelectedGadgets.GetTopMostGadget().Geometry;
                double U = top.Y;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.Y = U;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Copies the leftmost gadget's width to every selected gadget. Positions stay the same, so
        /// gadgets grow or shrink to the right.
        /// </summary>
        private void MakeSameWidth()
        {
            RectangleGeometry left = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry;
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                double W = left.Width;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.Width = W;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Copies the leftmost gadget's height to every selected gadget. Positions stay the same,
        /// so gadgets grow or shrink downward.
        /// </summary>
        private void MakeSameHeight()
        {
            RectangleGeometry left = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry;
            if (m_ActivePanel.SelectedGadgets.Count > 1)
            {
                double H = left.Height;
                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                {
                    gadget.Geometry.Height = H;
                }
            }
            m_ActivePanel.Invalidate(true);
            m_ActivePanel.RefreshSelection();
        }

        /// <summary>
        /// Keeps the leftmost and rightmost gadgets fixed and moves the ones between them so that
        /// all gaps are equal. It needs at least three gadgets, because with two there is nothing
        /// to move.
        /// </summary>
        private void MakeHorizontalSpacingEqual()
        {
            GadgetsContainer selectedGadgets = m_ActivePanel.SelectedGadgets;

            if (selectedGadgets.Count > 2)
            {
                // The end gadgets are looked up before sorting. Later they are recognized by
                // comparison with these geometry objects.
                RectangleGeometry left = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry;
                RectangleGeometry right = m_ActivePanel.SelectedGadgets.GetRightMostGadget().Geometry;
                // Sorting reorders the selection container itself by left edge, so the placement
                // loop below walks the gadgets from left to right.
                selectedGadgets.SortLeftBoundXcoordinate();

                double width = 0;
                int n = selectedGadgets.Count;

                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                    width += gadget.Geometry.Width;

                // The free space between the outer edges is divided into n - 1 gaps. Example: left
                // at X 0 width 10, a middle gadget of width 20, right at X 100 width 10. The total
                // width is 40, so distance is (110 - 0 - 40) / 2 = 35. The middle gadget gets X 45
                // and ends at 65, which leaves 35 before the right gadget.
                double distance = ((right.X + right.Width) - left.X - width) / (n - 1);

                RectangleGeometry last = left;

                foreach (GadgetBase gadget in selectedGadgets)
                {
                    // The two end gadgets are skipped. Each other gadget is placed one gap after
                    // the right edge of the previously placed one, starting from the leftmost.
                    if (gadget.Geometry != left && gadget.Geometry != right)
                    {
                        gadget.Geometry.X = last.X + last.Width + distance;
                        last = gadget.Geometry;
                    }
                }
                m_ActivePanel.Invalidate(true);
                m_ActivePanel.RefreshSelection();
            }
        }

        /// <summary>
        /// Shifts each gadget after the first to the right by an amount that grows by increment per
        /// position in left-to-right order, so every gap widens by increment. A negative increment
        /// narrows the gaps.
        /// </summary>
        private void IncreaseHorizontalSpacing(int increment)
        {
            GadgetsContainer selectedGadgets = m_ActivePanel.SelectedGadgets;

            if (selectedGadgets.Count > 2)
            {
                RectangleGeometry left = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry;
                selectedGadgets.SortLeftBoundXcoordinate();

                double delta = 0;

                // Example with increment 5: gadgets at X 0, 30 and 60 move to 0, 35 and 70.
                foreach (GadgetBase gadget in selectedGadgets)
                {
                    gadget.Geometry.X = gadget.Geometry.X + delta;
                    delta = delta + increment;
                }

                m_ActivePanel.Invalidate(true);
                m_ActivePanel.RefreshSelection();
            }
        }

        /// <summary>
        /// Packs the selected gadgets edge to edge from left to right, starting at the leftmost
        /// gadget, which does not move.
        /// </summary>
        private void RemoveHorizontalSpacing()
        {
            GadgetsContainer selectedGadgets = m_ActivePanel.SelectedGadgets;

            if (selectedGadgets.Count > 2)
            {
                RectangleGeometry left = m_ActivePanel.SelectedGadgets.GetLeftMostGadget().Geometry;
                selectedGadgets.SortLeftBoundXcoordinate();

                RectangleGeometry last = left;
                foreach (GadgetBase gadget in selectedGadgets)
                {
                    if (gadget.Geometry != left)
                    {
                        // Each gadget's X becomes the previous gadget's right edge. Example:
                        // leftmost at X 0 width 10, so the next gadget gets X 10, and if it is 15
                        // wide the one after gets X 25.
                        gadget.Geometry.X = last.X + last.Width;
                        last = gadget.Geometry;
                    }
                }

                m_ActivePanel.Invalidate(true);
                m_ActivePanel.RefreshSelection();
            }
        }

        /// <summary>
        /// This is the vertical counterpart of MakeHorizontalSpacingEqual. The topmost and
        /// bottommost gadgets stay fixed, and the others are spread so that every vertical gap is
        /// the same. It needs at least three gadgets.
        /// </summary>
        private void MakeVerticalSpacingEqual()
        {
            GadgetsContainer selectedGadgets = m_ActivePanel.SelectedGadgets;

            if (selectedGadgets.Count > 2)
            {
                RectangleGeometry top = m_ActivePanel.SelectedGadgets.GetTopMostGadget().Geometry;
                RectangleGeometry bottom = m_ActivePanel.SelectedGadgets.GetBottomMostGadget().Geometry;
                // Sorting by top edge reorders the selection container, so the placement loop goes
                // from top to bottom.
                selectedGadgets.SortTopBoundYcoordinate();

                double height = 0;
                int n = selectedGadgets.Count;

                foreach (GadgetBase gadget in m_ActivePanel.SelectedGadgets)
                    height += gadget.Geometry.Height;

                // Example: top at Y 0 height 10, a middle gadget of height 20, bottom at Y 100
                // height 10. The total height is 40, so distance is (110 - 40) / 2 = 35 and the
                // middle gadget gets Y 45.
                double distance = ((bottom.Y + bottom.Height) - top.Y - height) / (n - 1);

                RectangleGeometry last = top;

                foreach (GadgetBase gadget in selectedGadgets)
                {
                    if (gadget.Geometry != top && gadget.Geometry != bottom)
                    {
                        gadget.Geometry.Y = last.Y + last.Height + distance;
                        last = gadget.Geometry;
                    }
                }
                m_ActivePanel.Invalidate(true);
                m_ActivePanel.RefreshSelection();
            }
        }

        /// <summary>
        /// Shifts the gadgets down by an offset that grows by increment for each gadget in
        /// top-to-bottom order. The topmost stays put, and each vertical gap changes by increment.
        /// </summary>
        private void IncreaseVerticalSpacing(int increment)
        {
            GadgetsContainer selectedGadgets = m_ActivePanel.SelectedGadgets;

            if (selectedGadgets.Count > 2)
            {
                RectangleGeometry top = m_ActivePanel.SelectedGadgets.GetTopMostGadget().Geometry;
                selectedGadgets.SortTopBoundYcoordinate();

                double delta = 0;
                
                foreach (GadgetBase gadget in selectedGadgets)
                {
                    gadget.Geometry.Y = gadget.Geometry.Y + delta;
                    delta = delta + increment;
                }

                m_ActivePanel.Invalidate(true);
                m_ActivePanel.RefreshSelection();
            }
        }

        /// <summary>
        /// Stacks the selected gadgets with no vertical gaps in top-to-bottom order. The topmost
        /// gadget does not move, and each later gadget's Y becomes the previous gadget's bottom
        /// edge.
        /// </summary>
        private void RemoveVerticalSpacing()
        {
            GadgetsContainer selectedGadgets = m_ActivePanel.SelectedGadgets;

            if (selectedGadgets.Count > 2)
            {
                RectangleGeometry top = m_ActivePanel.SelectedGadgets.GetTopMostGadget().Geometry;
                selectedGadgets.SortTopBoundYcoordinate();

                RectangleGeometry last = top;
                
                foreach (GadgetBase gadget in selectedGadgets)
                {
                    if (gadget.Geometry != top)
                    {
                        gadget.Geometry.Y = last.Y + last.Height;
                        last = gadget.Geometry;
                    }
                }
                
                m_ActivePanel.Invalidate(true);
                m_ActivePanel.RefreshSelection();
            }
        }

        #endregion Gadget edit menu



        /// <summary>
        /// The tab title and background are updated only when the grid holds a schema, but the
        /// project is marked changed after any edit made in this grid.
        /// </summary>
        private void pgSchemaProperties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            GadgetsContainer schema = pgSchemaProperties.SelectedObject as GadgetsContainer;
            if (schema != null)
            {
                UpdateSchemaProperties(schema);
            }
            ProjectChanged();
        }

        /// <summary>
        /// Copies the schema's name to the selected tab's caption and its BackgroundColor to the
        /// display.
        /// </summary>
        private void UpdateSchemaProperties(GadgetsContainer schema)
        {
            uiTabSchemas.SelectedTab.Text = schema.PanelName;
            try
            {
                // Assigning a color the display control does not accept throws. In that case the
                // user is warned and both the schema and the display fall back to white, so the
                // stored color and the shown color stay the same.
                m_ActivePanel.SchemaDisplay.BackColor = schema.BackgroundColor;
            }
            catch 
            {
                MessageBox.Show("Unsupported background color", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                schema.BackgroundColor = System.Drawing.Color.White;
                m_ActivePanel.SchemaDisplay.BackColor = System.Drawing.Color.White;
            }
        }

        private void uiTab1_MouseClick(object sender, MouseEventArgs e)
        {
            if (uiTabSchemas.TabPages.Count > 0)
            {
                // Only a right click above the first tab page's top opens the menu, which is in
                // the tab header strip and not inside a schema.
                if (e.Button == MouseButtons.Right && e.Y < uiTabSchemas.TabPages[0].Top)
                {
                    PanelContextMenu panelContextMenu = new PanelContextMenu(this, m_project.Schemas, uiTabSchemas.SelectedTab.Index);
                    // The click position is relative to the tab control, so the control's Left and
                    // Top are added to turn it into form coordinates for the menu.
                    panelContextMenu.Show(this, new System.Drawing.Point(uiTabSchemas.Left + e.X, uiTabSchemas.Top + e.Y));
                }
            }
        }

        /// <summary>
        /// Previews the project in a touchscreen window. The project is saved to a temporary file
        /// named by a new GUID in the project folder, the runtime configuration is pointed at that
        /// file, and the file is deleted after the window closes.
        /// </summary>
        private void TestTouchscreen()
        {
            // - create a tmp file
            // - runtime run with tmp file with usage of localhost connctions 
            // - when running TP form close, then delete tmp file
            System.Guid tempFileName = System.Guid.NewGuid();
            // The same path is built from Project.Path with any trailing separator trimmed, then
            // one separator, the GUID and the ".touch.tmp" suffix. It is rebuilt identically for
            // the configuration and for the deletion below.
            this.m_project.SaveToXML(Project.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + tempFileName.ToString() + ".touch.tmp");

            RALROVO.AlvoTix.Touchscreen.TouchscreenConfiguration.CurrentConfiguration.VisualDefinitionFile = Project.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + tempFileName.ToString() + ".touch.tmp";
            // Images are read from the "images" subfolder of the project folder. The trailing
            // separator is kept in the path.
            RALROVO.AlvoTix.Touchscreen.TouchscreenConfiguration.CurrentConfiguration.DefaultBitmapFilesPath = Project.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + "images" + System.IO.Path.DirectorySeparatorChar;
            RALROVO.AlvoTix.Touchscreen.TouchscreenConfiguration.CurrentConfiguration.AlarmDefinitionFile = Project.AlarmsConfigFilePath;
            RALROVO.AlvoTix.Touchscreen.TouchscreenConfiguration.CurrentConfiguration.StartUnlocked = true;
            // A fresh ClientConfig is created, and Project.FillClientConfig fills it with the
            // host, port and credential strings passed here for the preview session.
            RALROVO.AlvoTix.Touchscreen.TouchscreenConfiguration.CurrentConfiguration.ClientsConfig = new ClientConfig("");
            Project.FillClientConfig(TouchscreenConfiguration.CurrentConfiguration.ClientsConfig, "localhost", 12345, "admin", "rw");

            // The window size is the project size plus fixed extra width and height. The using
            // block disposes the form when the dialog returns.
            using (TouchscreenForm touchscreenForm = new TouchscreenForm("", new System.Drawing.Rectangle(0, 0, Project.Size.Width + 16, Project.Size.Height + 96), true, true, true, false, false, 60))
            {
                touchscreenForm.ShowCloseButton = true;
                touchscreenForm.ShowLoginButton = false;
                try
                {
                    // Exceptions thrown while the preview runs are swallowed, so the editor stays
                    // open and the temporary file is still removed below.
                    touchscreenForm.ShowDialog();
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Deletion happens only if the file exists, and any failure is ignored.
                if (System.IO.File.Exists(Project.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + tempFileName.ToString() + ".touch.tmp"))
                {
                    System.IO.File.Delete(Project.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + tempFileName.ToString() + ".touch.tmp");
                }
            }
            catch (Exception)
            {
            }
        }

        #region MDI project menu
        /// <summary>
        /// Shows the new-panel dialog for gc and, only if the user confirms, adds the schema to the
        /// project and opens it in a new tab.
        /// </summary>
        public void AddNewPanel(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.GadgetsContainer gc)
        {
            // ParentSchemas is set before the dialog opens, so the container already knows the
            // project's schema list.
            gc.ParentSchemas = Project.Schemas; // Needed for copy/paste
            NewPanelDialog npd = new NewPanelDialog(gc);
            npd.ShowDialog();
            if (npd.PanelOK)
            {
                m_project.Schemas.Add(gc);
                PanelControl panelControl = new PanelControl(gc, this);
                // The panel's events are routed to this form's handlers, which keep the property
                // grids and the project state in step with the schema.
                panelControl.BackgroundSingleClicked += new SchemaDisplayEventHandler(panelControl_BackgroundSingleClicked);
                panelControl.GadgetEdited             += new SchemaDisplayGadgetEdited(panelControl_GadgetEdited);
                panelControl.GadgetSelectionFinished  += new SchemaDisplaySelectionEventHandler(panelControl_GadgetSelectionFinished);
                UiTabPanel tabPage = new UiTabPanel(panelControl);
                // The panel keeps a back reference to its tab page, and the layer display follows
                // the form's current m_showLayers setting.
                panelControl.ParrentUITabPage = tabPage;
                tabPage.Panel.ShowLayers(m_showLayers);
                tabPage.Controls.Add(panelControl);
                this.uiTabSchemas.TabPages.Add(tabPage);
                panelControl.Dock = DockStyle.Fill;
                panelControl.PanelName = gc.PanelName;
                ProjectChanged();
            }
        }

        /// <summary>
        /// Shows the open dialog. The merge itself runs in openFileDialog2_FileOk_1 when the user
        /// confirms a file.
        /// </summary>
        private void AddExistingProject()
        {
            openFileDialog2.DefaultExt = ".touch";
            openFileDialog2.ShowDialog();
        }

        private void openFileDialog2_FileOk_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Merges another project file into this one. Its images are copied, and its schemas
            // and variable connections are appended to the current project.
            string path = ((OpenFileDialog)sender).FileName;
            DialogResult dialogResult = MessageBox.Show("Images of both project will be merged in the same directory. There should'n be the same file names. In that case images will not be overwriten", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            if (dialogResult == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }

            TouchEditProject openedProject = TouchEditProject.LoadFromXML(path);

            String[] files = Directory.GetFiles(openedProject.ImagesPath);
            string sourcePath;
            string destPath;
            foreach (String filePath in files)
            {
                sourcePath = filePath;

                // The destination is ImagesPath joined to the file name by plain concatenation, so
                // this relies on ImagesPath ending with a separator.
                destPath = Project.ImagesPath + Path.GetFileName(filePath);
                try
                {
                    //overwrite should'n be allowed
                    File.Copy(sourcePath, destPath, false);
                }
                catch (IOException)
                {
                }
            } 

            // The loaded schemas are appended after the existing ones, in their original order.
            foreach (GadgetsContainer gc in openedProject.Schemas)
            {
                Project.Schemas.Add(gc);
            }

            foreach (VariablesConnection vc in openedProject.VariableSelectorDialog.VariablesConnectionsContainer)
            {
                Project.VariableSelectorDialog.VariablesConnectionsContainer.AddConnection(vc);
            }

            // After all connections are added, the retrieved event is raised once so that
            // listeners see the merged set.
            Project.VariableSelectorDialog.VariablesConnectionsContainer.CallVariablesRetrievedEvent();

            // All schemas, both old and merged, are passed to LoadSchemas to rebuild the tabs.
            LoadSchemas(Project.Schemas);
            ProjectChanged();
        }

        #endregion

        #region new Gadget
        private void lvGadgets_MouseDown(object sender, MouseEventArgs e)
        {
            ListView lv = sender as ListView;
            // GetItemAt returns null when the press is not over an item, and then no drag starts.
            ListViewItem lvi = lv.GetItemAt(e.X, e.Y);
            ListViewGadgetDescription selectedItem = null;

            try
            {
                // UI feedback - select the item under mouse cursor
                if (lvi != null)
                {
                    lv.Items[lv.Items.IndexOf(lvi)].Selected = true;
                    selectedItem = lvi as ListViewGadgetDescription;
                }
                else
                {
                    // do not start any drag operation
                    // if the cursor is not over any item
                    return;
                }

                // determine which item user wants to drag & drop
                // only selected item can be dragged
                if (selectedItem != null)
                {
                    // VirtualClone of the factory gadget gives each drop its own gadget instance,
                    // so the library template is never placed in a schema.
                    GadgetBase objectToDrop = selectedItem.GadgetDescription.FactoryGadget.VirtualClone();

                    // start drag operation
                    DoDragDrop(new DataObject(typeof(GadgetBase).ToString(), objectToDrop),
                        DragDropEffects.All);
                }
                else
                {
                    // start no drag operation if no item is selected
                    return;
                }
            }
            catch
            {
                throw new Exception();
            }
        }
        #endregion

        #region initialization gadget menu
        /// <summary>
        /// Fills the gadget and zoom combo boxes and attaches their Closed handlers.
        /// </summary>
        private void InitializeMenus()
        {
            UIComboBox gadgetComboBox = (UIComboBox)this.cmGadgetList.Control;
            // Each gadget item shows the description's name and carries its factory gadget as the
            // item value.
            List<GadgetDescription> gadgetList = new LibraryManipulation().Gadgets;
            UIComboBoxItem[] gadgetItems = new UIComboBoxItem[gadgetList.Count];
            for (int i = 0; i < gadgetList.Count; ++i)
            {
                gadgetItems[i] = new UIComboBoxItem(gadgetList[i].Name, gadgetList[i].FactoryGadget);
            }
            gadgetComboBox.Items.AddRange(gadgetItems);
            gadgetComboBox.SelectedIndex = 0;
            
            // The two gadget list combos are linked through their Closed handlers, which copy the
            // chosen index to the other one.
            UIComboBox gadgetComboBox1 = (UIComboBox)this.cmGadgetList1.Control;
            UIComboBox gadgetComboBox2 = (UIComboBox)this.cmGadgetList2.Control;

            gadgetComboBox1.Closed += new EventHandler(uiComboBox1_Closed);
            gadgetComboBox2.Closed += new EventHandler(uiComboBox2_Closed);

            UIComboBox zoomComboBox = (UIComboBox)this.cmZoom.Control;
            // Each zoom item's value is the percentage as an int. Zoom handlers divide it by 100,
            // so "150%" gives a DocScale of 1.5.
            UIComboBoxItem[] zoomItems = new UIComboBoxItem[] {
                new UIComboBoxItem("400%", 400),
                new UIComboBoxItem("200%", 200),
                new UIComboBoxItem("150%", 150),
                new UIComboBoxItem("125%", 125),
                new UIComboBoxItem("100%", 100),
                new UIComboBoxItem("75%", 75),
                new UIComboBoxItem("50%", 50),
                new UIComboBoxItem("25%", 25) };
            zoomComboBox.Items.AddRange(zoomItems);
            // Index 4 is the "100%" entry, so the combo starts at scale 1.
            zoomComboBox.SelectedIndex = 4;

            UIComboBox zoomMenu = (UIComboBox)this.cmZoom3.Control;
            UIComboBox zoomToolbar = (UIComboBox)this.cmZoom2.Control;

            zoomMenu.Closed += new EventHandler(uiComboBoxZoomMenu_Closed);
            zoomToolbar.Closed += new EventHandler(uiComboBoxZoomToolBar_Closed);           
        }

        /// <summary>
        /// Applies the zoom chosen in the menu zoom combo to the active panel.
        /// </summary>
        private void Zoom()
        {
            UIComboBox zoom = (UIComboBox)this.cmZoom3.Control;
            // The item value is unboxed as int, which matches the int values stored by
            // InitializeMenus.
            int zoomValue = (int)zoom.SelectedItem.Value;
            m_ActivePanel.SchemaDisplay.DocScale = ((float)zoomValue) / 100;
        }

        private void uiComboBoxZoomToolBar_Closed(Object sender, EventArgs e)
        {
            // The toolbar handler does nothing when the combo closes without a selected item.
            if (((UIComboBox)sender).SelectedItem != null)
            {
                int zoomValue = (int)(((UIComboBox)sender).SelectedItem.Value);
                m_ActivePanel.SchemaDisplay.DocScale = ((float)zoomValue) / 100;
                
            }
        }

        private void uiComboBoxZoomMenu_Closed(Object sender, EventArgs e)
        {
            int zoomValue = (int)(((UIComboBox)sender).SelectedItem.Value);
            m_ActivePanel.SchemaDisplay.DocScale = ((float)zoomValue) / 100;
        }

        /// <summary>
        /// Copies the chosen index to the other gadget combo, so both show the same gadget, then
        /// applies the choice through GadgetsSelection.
        /// </summary>
        private void uiComboBox1_Closed(object sender, EventArgs e)
        {
            (this.cmGadgetList2.Control as UIComboBox).SelectedIndex = (this.cmGadgetList1.Control as UIComboBox).SelectedIndex;
            this.GadgetsSelection();
        }

        private void uiComboBox2_Closed(object sender, EventArgs e)
        {
            (this.cmGadgetList1.Control as UIComboBox).SelectedIndex = (this.cmGadgetList2.Control as UIComboBox).SelectedIndex;
            this.GadgetsSelection();
        }

        #endregion

        #region VariableManager

        /// <summary>
        /// Reuses the project's variable selector dialog as a variable manager. The manager style
        /// is turned on only while the modal dialog is open and turned off again afterwards.
        /// </summary>
        private void VariableManager()
        {
            Project.VariableSelectorDialog.VariableManagerStyle = true;
            // The wait cursor stays set until ShowDialog returns, and then the arrow cursor is
            // set.
            this.Cursor = Cursors.WaitCursor;
            Project.VariableSelectorDialog.ShowDialog();
            this.Cursor = Cursors.Arrow;
            Project.VariableSelectorDialog.VariableManagerStyle = false;
        }

        #endregion

        #region Project Intialization

        /// <summary>
        /// Loads a project file into m_project and builds its tabs. It returns false after showing
        /// an error message if the file cannot be loaded, and in that case m_project is left as it
        /// was before the call.
        /// </summary>
        private bool LoadProject(string path)
        {
            try
            {
                m_project = TouchEditProject.LoadFromXML(path);
                
            }
            catch
            {
                MessageBox.Show("Invalid touchscreen editor file format", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            // Tabs are built only after a successful load. Close buttons are enabled, and closing
            // a tab is routed to uiTab1_ClosingTab, which can cancel it.
            LoadSchemas(m_project.Schemas);
            this.uiTabSchemas.ShowCloseButton = true;
            this.uiTabSchemas.ClosingTab += new Janus.Windows.UI.Tab.TabCancelEventHandler(uiTab1_ClosingTab);
            return true;
        }
        #endregion
    }
}
