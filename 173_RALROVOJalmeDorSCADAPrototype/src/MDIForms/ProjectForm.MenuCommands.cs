/*
 * Handles the project editor window's menu and toolbar commands, with a single dispatcher that
 * routes each command key to a private handler. Most handlers act on m_ActivePanel, the panel
 * shown in the selected tab, or on the project held in m_project. Editing actions call
 * ProjectChanged, which sets the project's changed flag and enables the save commands, and closing
 * the form asks CloseProject whether to cancel. Touchscreen export builds a client configuration
 * from the project's variable connections, and the touchscreen command can rewrite the connections
 * in an existing file before opening the configuration editor on it. Copy and paste pass gadgets
 * between panels through the shared GadgetsClipBoard container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Northwoods.Go;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.Prototype.Dialogs;
using RALROVO.JalmeDor.SCADA.Prototype.Interfaces;
using RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor;
using RALROVO.AlvoTix.Client.Configurator;
using RALROVO.AlvoTix.Client.Configurator.Clients;
using RALROVO.AlvoTix.Client.Configurator.Clients.Properties;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.Touchscreen;
using Janus.Windows.UI;
using Janus.Windows.UI.CommandBars;
using Janus.Windows.UI.Tab;

namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms
{
    public partial class ProjectForm : Form, IProjectForm
    {
        #region Menu commands

        /// <summary>
        /// Routes every command click by its key. Keys with no matching case fall to the empty
        /// default and are ignored, so a new command does nothing until a case is added here.
        /// </summary>
        private void uiCommandManager1_CommandClick(object sender, CommandEventArgs e)
        {
            switch (e.Command.Key)
            {
                case "cmSaveAs":
                    SaveAs();
                    break;
                case "cmRenameVariables":
                    RenameVariables();
                    break;
                case "cmDuplicatePanel":
                    DuplicatePanel();
                    break;
                case "cmConnectAndRetrieveVariables":
                    VariableManager();
                    break;

                // Clipboard, selection, export, project and panel commands follow. Cut is Copy
                // followed by Delete, in that order, so the clipboard captures the gadgets before
                // they are removed from the panel.
                case "cmDelete":
                    Delete();
                    break;
                case "cmCopy":
                    Copy();
                    break;
                case "cmPaste":
                    Paste();
                    break;
                case "cmCut":
                    Copy();
                    Delete();
                    break;
                case "cmSelectAll":
                    SelectAll();
                    break;
                case "cmExportToWeb":
                    ExportToWeb("AlvoTix-WebPanel");
                    break;
                case "cmExportToMiniWeb":
                    ExportToWeb("MiniPLC-WebPanel");
                    break;
                case "cmProjectProperties":
                    ProjectProperties();
                    break;
                case "cmCloseProject":
                    CloseProject();
                    break;
                case "cmClosePanel":
                    ClosePanel();
                    break;
                case "cmTestTouchScreen":
                    TestTouchscreen();
                    break;
                case "cmSave":
                    SaveProject();
                    break;
                // A new panel starts from the default gadget container rather than from the active
                // panel's contents.
                case "cmPanel":
                    {
                        GadgetsContainer schemas = GadgetsContainer.GetDefaultInstance();
                        AddNewPanel(schemas);
                        break;
                    }
                // Alignment and sizing commands act on the current selection; the spacing pairs
                // reuse one method, with +5 widening and -5 narrowing the gap.
                case "cmLefts":
                    AlignLefts();
                    break;
                case "cmCenters":
                    AlighCenters();
                    break;
                case "cmRights":
                    AlignRights();
                    break;
                case "cmTops":
                    AlignTops();
                    break;
                case "cmMiddles":
                    AlignMiddles();
                    break;
                case "cmBottoms":
                    AlignBottoms();
                    break;
                case "cmWidth":
                    MakeSameWidth();
                    break;
                case "cmHeight":
                    MakeSameHeight();
                    break;
                case "cmBooth":
                    MakeTheSameSize();
                    break;
                case "cmHSMakeEqual":
                    MakeHorizontalSpacingEqual();
                    break;
                case "cmHSIncrease":
                    IncreaseHorizontalSpacing(5);
                    break;
                case "cmHSDecrease":
                    IncreaseHorizontalSpacing(-5);
                    break;
                case "cmHSRemove":
                    RemoveHorizontalSpacing();
                    break;
                case "cmVSMakeEqual":
                    MakeVerticalSpacingEqual();
                    break;
                case "cmVSIncrease":
                    IncreaseVerticalSpacing(5);
                    break;
                case "cmVSDecrease":
                    IncreaseVerticalSpacing(-5);
                    break;
                case "cmVSRemove":
                    RemoveVerticalSpacing();
                    break;
                case "cmAddExistingProject":
                    AddExistingProject();
                    break;
                case "cmGadgetList":
                    GadgetsSelection();
                    break;
                // These two commands call the active panel directly, with no wrapper method.
                case "cmClear":
                    m_ActivePanel.ClearSelection();
                    break;
                case "cmInvert":
                    m_ActivePanel.InvertSelection();
                    break;
                case "cmShowLayers":
                    ShowLayers();
                    break;
                case "cmProjectAlarmsConfiguration":
                    ProjectAlarmsConfiguration();
                    break;
                case "cmZoom":
                    Zoom();
                    break;
                case "cmFitToWidth":
                    FitToWidth();
                    break;
                case "cmFitToHeight":
                    FitToHeight();
                    break;
                case "cmExportConfigFile":
                    ExportConfigFile();
                    break;
                case "cmTouchscreenConfiguration":
                    RunTouchscreenConfiguration();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Scales the document so the project's height fills the display, less a 25 pixel margin,
        /// and scrolls back to the origin. For a display 625 high and a project 800 high, the scale
        /// is (625 - 25) / 800 = 0.75.
        /// </summary>
        private void FitToHeight()
        {
            // The cast to float comes before the division, so the integer sizes give a fractional
            // scale instead of a truncated one.
            m_ActivePanel.SchemaDisplay.DocScale = (float)(m_ActivePanel.SchemaDisplay.Height - 25) / Project.Size.Height;
            m_ActivePanel.SchemaDisplay.DocPosition = new PointF(0, 0);
        }

        /// <summary>
        /// Same as FitToHeight but uses width. A display 1049 wide and a project 1024 wide give
        /// (1049 - 25) / 1024 = 1.0.
        /// </summary>
        private void FitToWidth()
        {
            m_ActivePanel.SchemaDisplay.DocScale = (float)(m_ActivePanel.SchemaDisplay.Width - 25) / Project.Size.Width;
            m_ActivePanel.SchemaDisplay.DocPosition = new PointF(0, 0);
        }

        /// <summary>
        /// Saves the project under a new file name. The images folder is copied next to the new
        /// file first, and then the project's path and name are changed, it is saved and its panels
        /// are reloaded. Nothing happens if the dialog is cancelled.
        /// </summary>
        private void SaveAs()
        {
            DialogResult res = saveFileDialog1.ShowDialog();
            if (res == DialogResult.OK)
            {
                string path = saveFileDialog1.FileName;
                string dirname = Path.GetDirectoryName(path);
                try
                {
                    // The image list is read from the current ImagesPath before Project.Path is
                    // changed further down.
                    string[] imageFiles = Directory.GetFiles(Project.ImagesPath);

                    // The path is built with explicit backslashes, and existing image files at the
                    // destination are overwritten.
                    Directory.CreateDirectory (dirname + "\\images\\");

                    foreach (string fileName in imageFiles)
                    {
                        string sourcePath = fileName;
                        string destPath = dirname + "\\images\\" + Path.GetFileName(fileName);
                        // A failure to copy one file is ignored, so the remaining images are still
                        // copied.
                        try
                        {
                            File.Copy(sourcePath, destPath, true);
                        }
                        catch ( IOException )
                        { }
                    }
                }
                catch (Exception ex)
                {
                    // A missing source images directory is skipped without a message. Any other
                    // failure shows an error, but the save still goes ahead.
                    if (!(ex is DirectoryNotFoundException))
                    {
                        MessageBox.Show("Copy images failed.", MainForm.APPLICATION_NAME,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // The project name is the chosen file name without its extension; for example,
                // choosing a file named Plant.xml makes the name Plant.
                Project.Path = dirname;
                Project.Name = Path.GetFileNameWithoutExtension(path);
                CreateProjectFormName(Project);
                SaveProject();
                LoadSchemas(Project.Schemas);
            }
        }

        /// <summary>
        /// Asks for a target file, suggesting the default touchscreen config name, then exports
        /// with a confirmation message.
        /// </summary>
        private void ExportConfigFile()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.DefaultExt = "*.config";
                dialog.FileName = "alvotix_touchscreen.config";
                dialog.Filter = String.Format("Touchscreen config files ({0})|{1}|All files|*.*",
                                              "alvotix_touchscreen.config", "alvotix_touchscreen.config");
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    ExportConfigFile(dialog.FileName, true);
                }
            }
        }

        /// <summary>
        /// Builds a touchscreen client configuration from the project and writes it to fileName.
        /// Common settings come from a temporary properties form, and one connection is created for
        /// each variable connection in the project.
        /// </summary>
        private void ExportConfigFile(string fileName, bool showMessage)
        {
            //Save to client config file (for TCP connection).
            ClientConfigurationManager configManager = new ClientConfigurationManager();
            // The properties form is filled in code and never shown. GetValues reads its controls
            // into commonConfig, and the form is disposed when the using block ends.
            TouchscreenCommonConfiguration commonConfig = new TouchscreenCommonConfiguration();
            configManager.ClientConfiguration.ClientConfigurationProperties = new TouchscreenClientProperties();
            using (TouchscreenCommonProperties commonConfigUI = new TouchscreenCommonProperties())
            {
                // The date-time pickers hold durations as an offset from a fixed origin. The
                // logout timeout is 600 s, shown as 00:10:00, and the timeout after start is 0.
                DateTime origin = new DateTime(2000, 1, 1);
                commonConfigUI.tbVisualDefinitionFile.Text = m_project.ProjectFilePath;
                commonConfigUI.tbDefaultBitmapPath.Text = "\\images";
                commonConfigUI.dtLogoutTimeout.Value = origin + TimeSpan.FromSeconds(600);
                commonConfigUI.dtTimeoutAfterStart.Value = origin + TimeSpan.FromSeconds(0);
                commonConfigUI.tbAlarmsDefinitonFile.Text = m_project.AlarmsConfigFilePath;

                //just to save it
                commonConfig.GetValues(commonConfigUI);
            }

            // Remote providers supply their own address, port and credentials. Every other
            // provider type gets a connection with fixed local defaults, keyed by its connection
            // string.
            foreach (VariablesConnection connection in Project.VariableSelectorDialog.VariablesConnectionsContainer)
            {
                if (connection.VariablesProvider.VariablesConnectionType == VariablesProviderTypeEnum.Remote)
                {
                    RemoteVariablesProvider remoteVariablesProvider = connection.VariablesProvider as RemoteVariablesProvider;
                    // A connection marked Remote whose provider is not a RemoteVariablesProvider
                    // adds nothing to the configuration.
                    if (remoteVariablesProvider != null)
                    {
                        configManager.CreateNewConnection(remoteVariablesProvider.ConnectionString, remoteVariablesProvider.Address, remoteVariablesProvider.Port, remoteVariablesProvider.UserName, remoteVariablesProvider.Password);
                        // The entry just created is looked up by its connection string so the
                        // simplified-login setting can be copied onto it.
                        configManager.ClientConfiguration.ClientConfig[remoteVariablesProvider.ConnectionString].Platform.TCPNativeConfig.SimplifiedLogin = remoteVariablesProvider.MiniPLCLogin;
                    }
                }
                else
                {
                    configManager.CreateNewConnection(connection.VariablesProvider.ConnectionString, "localhost", 12345, "admin", "rw");
                }
            }

            // The handler has to be attached before SaveConfiguration so the common touchscreen
            // settings are written into the same file.
            configManager.ClientConfiguration.ClientConfig.SaveClientCommonSpecificToXml += commonConfig.SaveToXML;
            configManager.SaveConfiguration(fileName);

            // Passing false lets callers export without any message box.
            if (showMessage)
            {
                MessageBox.Show(string.Format("Touchscreen config file was saved as \"{0}\".\n" +
                                              "You should edit remaining properties with AlvoTix Touchscreen config.", fileName), MainForm.APPLICATION_NAME,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Makes sure lastSavedConfigFile exists and matches the project's connections, then opens
        /// the configuration editor on it. A missing file is exported without asking; an existing
        /// one prompts Yes, No or Cancel.
        /// </summary>
        private void RunTouchscreenConfiguration()
        {
            if (!File.Exists(lastSavedConfigFile))
            {
                ExportConfigFile(lastSavedConfigFile, false);
            }
            else
            {
                DialogResult result =
                    MessageBox.Show(
                        string.Format("Would you like to replace connection configuration in \"{0}\" with the current one?",
                                      lastSavedConfigFile),
                        MainForm.APPLICATION_NAME, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1);
                switch (result)
                {
                    // Yes loads both the client settings and the touchscreen settings from the
                    // existing file, so only the connections are replaced and the rest is written
                    // back.
                    case DialogResult.Yes: //replace variable connections in touchscreen config file
                        var clientConfig = new ClientConfig(lastSavedConfigFile);
                        var tsConfig = new TouchscreenConfiguration();
                        tsConfig.Load(lastSavedConfigFile);

                        // The IDs are collected first and removed in a second loop, so removals
                        // don't shift the indexes the first loop is reading.
                        var connectionIDList = new List<string>();
                        for (int i = 0; i < clientConfig.Count; i++)
                        {
                            connectionIDList.Add(clientConfig[i].CID);
                        }

                        foreach (var cid in connectionIDList)
                        {
                            clientConfig.RemoveConnection(cid);
                        }

                        // This rebuilds the connections with the same rules as ExportConfigFile.
                        // Like that path, it also sets SimplifiedLogin here.
                        foreach (VariablesConnection connection in Project.VariableSelectorDialog.VariablesConnectionsContainer)
                        {
                            if (connection.VariablesProvider.VariablesConnectionType == VariablesProviderTypeEnum.Remote)
                            {
                                RemoteVariablesProvider remoteVariablesProvider = connection.VariablesProvider as RemoteVariablesProvider;
                                if (remoteVariablesProvider != null)
                                {
                                    var connectionConfig = new ConnectionConfig(remoteVariablesProvider.Address,
                                                                                remoteVariablesProvider.Port,
                                                                                remoteVariablesProvider.
                                                                                    ConnectionString);
                                    connectionConfig.Credentials.User = remoteVariablesProvider.UserName;
                                    connectionConfig.Credentials.Password = remoteVariablesProvider.Password;
                                    clientConfig.AddConnection(connectionConfig);
                                    clientConfig[remoteVariablesProvider.ConnectionString].Platform.TCPNativeConfig.SimplifiedLogin = remoteVariablesProvider.MiniPLCLogin;
                                }
                            }
                            else
                            {
                                var connectionConfig = new ConnectionConfig("localhost", 12345,
                                                                            connection.VariablesProvider.ConnectionString);
                                connectionConfig.Credentials.User = "admin";
                                connectionConfig.Credentials.Password = "rw";
                                clientConfig.AddConnection(connectionConfig);
                            }
                        }
                        // Attaching tsConfig.Save writes the loaded touchscreen settings back
                        // along with the rebuilt connections.
                        clientConfig.SaveClientCommonSpecificToXml += tsConfig.Save;
                        SaveTouchscreenConfigFile(clientConfig, lastSavedConfigFile);
                        break;
                    // Cancel leaves without opening the editor. No keeps the file unchanged and
                    // falls through to the editor.
                    case DialogResult.Cancel:
                        return;
                }
            }
            //in all cases run editor

            var editor = new ClientConfigurationForm(new string[] { "-o", lastSavedConfigFile, "-t", "Touchscreen", "-i", "Touchscreen" });

            // When the editor returns Yes, the file it last used becomes the default for the next
            // run.
            if (editor.ShowDialog() == DialogResult.Yes)
            {
                lastSavedConfigFile = editor.ConfigFileName;
            }
        }

        /// <summary>
        /// Writes the client configuration as indented UTF-8 XML under a touchscreenConfig root in
        /// its own namespace, with a second namespace prefix declared on the root. The file at
        /// configFileName is overwritten.
        /// </summary>
        private void SaveTouchscreenConfigFile(ClientConfig touchscreenClientConfig, string configFileName)
        {
            XmlTextWriter xmlWriter = new XmlTextWriter(configFileName, Encoding.UTF8)
                                          {Formatting = Formatting.Indented};
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("touchscreenConfig",
                                        "http://dev.touchpanel.example/xml/config/client/tcp");
            xmlWriter.WriteAttributeString("xmlns", "esgid", "http://www.w3.org/2000/xmlns/",
                                           "http://dev.touchpanel.example/xml/esgid");

            // The configuration writes its own elements between the root's start and end tags, so
            // this call must stay between them.
            touchscreenClientConfig.SaveToXML(xmlWriter);

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();
        }

        /// <summary>
        /// Gathers the variables attached to the selected gadgets and opens the rename form on
        /// them. Gadgets that do not implement IAttachedVariables contribute nothing, and an empty
        /// selection only shows a message.
        /// </summary>
        private void RenameVariables()
        {
            if (m_ActivePanel.SelectedGadgets.Count == 0)
            {
                MessageBox.Show("Nothing is selected.", MainForm.APPLICATION_NAME, MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                return;
            }
            List<AttachedVariable> attachedVariables = new List<AttachedVariable>();

            foreach (GadgetBase gadgetBase in m_ActivePanel.SelectedGadgets)
            {
                if (gadgetBase is IAttachedVariables)
                {
                    attachedVariables.AddRange(((gadgetBase as IAttachedVariables)).AttachedVariables);
                }
            }

            var renameForm = new NameReplaceForm(m_project.VariableSelectorDialog, attachedVariables);
            renameForm.ShowDialog();
        }

        /// <summary>
        /// Clones the active panel's gadget container and adds the clone as a new panel.
        /// </summary>
        private void DuplicatePanel()
        {
            GadgetsContainer schemas = m_ActivePanel.GadgetsContainer.VirtualClone(true);
            AddNewPanel(schemas);
        }

        /// <summary>
        /// Opens the alarms configuration dialog for the project. A blank alarms file path shows a
        /// warning pointing to project properties and returns without opening it.
        /// </summary>
        private void ProjectAlarmsConfiguration()
        {
            if (Project.AlarmsConfigFilePath == "")
            {
                MessageBox.Show(
                    "Project's alarms configuration file path not set.\nGo to 'File', 'Project properties' to change it.",
                    MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            using (AlarmsConfiguration alarmsConfiguration = new AlarmsConfiguration(Project))
            {
                alarmsConfiguration.Icon = Icon;
                alarmsConfiguration.ShowDialog();
            }
        }

        /// <summary>
        /// Toggles layer display for the whole project. Both command instances get the same check
        /// state, and every open panel is updated, not just the active one.
        /// </summary>
        private void ShowLayers()
        {
            m_showLayers = !m_showLayers;
            InheritableBoolean test = m_showLayers ? InheritableBoolean.True : InheritableBoolean.False;
            cmShowLayers1.Checked = test;
            cmShowLayers2.Checked = test;
            foreach (UITabPage tabPage in uiTabSchemas.TabPages)
            {
                ((tabPage as UiTabPanel).Panel).ShowLayers(m_showLayers);
            }
            // Only the active panel's display is refreshed here.
            m_ActivePanel.SchemaDisplay.Refresh();
        }

        /// <summary>
        /// Selects the gadgets on the active panel that match the gadget chosen in the toolbar
        /// combo box. Nothing happens when there is no active panel.
        /// </summary>
        private void GadgetsSelection() //selecting by selector in case of multiple.
        {
            Janus.Windows.EditControls.UIComboBox cmselector = (Janus.Windows.EditControls.UIComboBox)cmGadgetList1.Control;
            if (m_ActivePanel != null)
            {
                m_ActivePanel.SelectGadgetType((GadgetBase)cmselector.SelectedItem.Value);
            }
        }

        #endregion

        #region Panels operations

        /// <summary>
        /// Asks for confirmation, then removes the selected tab's panel from the project's schemas,
        /// disposes the tab and marks the project changed. No leaves everything as it was.
        /// </summary>
        private void ClosePanel()
        {
            GadgetsContainer schemas = ((UiTabPanel)uiTabSchemas.SelectedTab).Panel.GadgetsContainer;
            string message = "Panel '" + schemas.PanelName + "' will be removed from project. Are you sure?";
            DialogResult res = MessageBox.Show(message, MainForm.APPLICATION_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            switch (res)
            {
                case DialogResult.Yes:
                    m_project.Schemas.Remove(schemas);
                    uiTabSchemas.SelectedTab.Dispose();
                    ProjectChanged();
                    break;
                case DialogResult.No:

                    break;
            }
            
        }
        #endregion

        #region Form events

        private void cmMainMenu_CommandClick(object sender, CommandEventArgs e)
        {
        }

        private void uiGadgetsPanel_DragLeave(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Edits a clone of the project in the settings dialog, so a cancelled dialog leaves
        /// m_project unchanged. When it ends with ProjectOK, the clone replaces the project, the
        /// panels are reloaded, the title is rebuilt and the project is marked changed.
        /// </summary>
        private void ProjectProperties()
        {
            TouchEditProject newProject = m_project.VirtualClone();

            ProjectSettingsDialog projectSettings = new ProjectSettingsDialog(newProject);
            projectSettings.ShowDialog();
            if (projectSettings.ProjectOK)
            {
                m_project = newProject;
                LoadSchemas(Project.Schemas);
                CreateProjectFormName(m_project);
                ProjectChanged();
            }
        }

        /// <summary>
        /// Puts the name and resolution in the window title, for example "Plant (Current resolution
        /// 1024x768)". A null project leaves the title as it was.
        /// </summary>
        private void CreateProjectFormName(TouchEditProject project)
        {
            if (project != null)
                Text = project.Name + " (Current resolution " + project.Size.Width + "x" + project.Size.Height + ")";
        }

        #region Project Changes operations

        /// <summary>
        /// Marks the project changed and refreshes both property grids, so values affected by the
        /// edit are shown again.
        /// </summary>
        private void pgExistingGadgetProp_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            //Для обновления визуальных компонент 
            ProjectChanged();
            pgExistingGadgetProp.Refresh();
            pgVisualAttributes.Refresh();
        }

        /// <summary>
        /// Enables both save commands along with setting the flag.
        /// </summary>
        public void ProjectChanged()
        {
            cmSave1.Enabled = InheritableBoolean.True;
            cmSave3.Enabled = InheritableBoolean.True;
            m_project.ProjectChangedFlag = true;
        }

        /// <summary>
        /// Only clears the flag; the save commands stay enabled.
        /// </summary>
        public void ProjectNotChanged()
        {
            m_project.ProjectChangedFlag = false;
        }

        /// <summary>
        /// CloseProject's result becomes the cancel value, so a true result keeps the form open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = CloseProject();
            base.OnClosing(e);
        }

        #endregion

        #region Copy / Paste

        private void SelectAll()
        {
            m_ActivePanel.SelectAll();
        }

        /// <summary>
        /// Puts the gadgets behind the selected display objects into a new container and stores it
        /// as the shared clipboard. An empty selection leaves the previous clipboard contents in
        /// place.
        /// </summary>
        private void Copy()
        {
            GoSelection sel = m_ActivePanel.SchemaDisplay.Selection;
            if (sel.Count != 0)
            {
                GadgetsContainer selectedSchemas = new GadgetsContainer();
                foreach (BoxUI selectedObject in sel)
                {
                    selectedSchemas.AddGadget(selectedObject.SchemaGadget);
                }
                GadgetsClipBoard.Gadgets = selectedSchemas;
            }
        }

        /// <summary>
        /// Adds the clipboard container to the active panel and selects its gadgets. With an empty
        /// clipboard nothing happens.
        /// </summary>
        private void Paste()
        {
            if (GadgetsClipBoard.Gadgets != null)
            {
                m_ActivePanel.SchemaDisplay.Selection.Clear();
                GadgetsContainer clipboardSchemas = GadgetsClipBoard.Gadgets;

                // While the check holds, every clipboard gadget is shifted by 50 in both x and y;
                // one shift moves a gadget at (100, 100) to (150, 150).
                int desplasament = 50;
                while (m_ActivePanel.GadgetsContainer.Contains(clipboardSchemas.GetTopMostGadget()))
                    clipboardSchemas.MoveAllGadgets(desplasament, desplasament);

                m_ActivePanel.AddAndSelectSchema(clipboardSchemas);

                // Pasted gadgets are always unlocked, whatever their locked state was when they
                // were copied.
                foreach (GadgetBase schemaObject in clipboardSchemas)
                {
                    schemaObject.Locked = false;// Force unlocked in paste elements
                }
                m_ActivePanel.SchemaDisplay.Invalidate();
            }
        }

        #endregion

        /// <summary>
        /// Deleting relies entirely on the active panel's selection, which Cut fills by way of
        /// Copy.
        /// </summary>
        private void Delete()
        {
            m_ActivePanel.DeleteSelection();
        }

        /// <summary>
        /// Shows the active panel's scale as a whole percentage in the zoom box, truncated rather
        /// than rounded: 0.755 becomes 75%.
        /// </summary>
        public void ZoomChanged(object sender, EventArgs e)
        {
            ((Janus.Windows.EditControls.UIComboBox)cmZoom2.Control).TextBox.Text = ((int)(m_ActivePanel.SchemaDisplay.DocScale * 100)).ToString() + "%";
        }
    }
}
