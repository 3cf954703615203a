namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms {
    using Janus.Windows.UI.CommandBars;
    
    
    public partial class ProjectForm : System.Windows.Forms.Form, RALROVO.JalmeDor.SCADA.Prototype.Interfaces.IProjectForm {
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectForm));
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.uiPanelManager1 = new Janus.Windows.UI.Dock.UIPanelManager(this.components);
            this.uiPanelGroup1 = new Janus.Windows.UI.Dock.UIPanelGroup();
            this.uiPanelGroup2 = new Janus.Windows.UI.Dock.UIPanelGroup();
            this.uiPropertiesPanlel = new Janus.Windows.UI.Dock.UIPanel();
            this.uiPropertiesPanlelContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
            this.pgExistingGadgetProp = new System.Windows.Forms.PropertyGrid();
            this.uiPanelSchemProps = new Janus.Windows.UI.Dock.UIPanel();
            this.uiPanelSchemPropsContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
            this.pgSchemaProperties = new System.Windows.Forms.PropertyGrid();
            this.uiValueCollectionProps = new Janus.Windows.UI.Dock.UIPanel();
            this.uiValueCollectionPropsContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
            this.pgVisualAttributes = new System.Windows.Forms.PropertyGrid();
            this.uiGadgetsPanel = new Janus.Windows.UI.Dock.UIPanel();
            this.uiGadgetsPanelContainer = new Janus.Windows.UI.Dock.UIPanelInnerContainer();
            this.lvGadgets = new System.Windows.Forms.ListView();
            this.gadgetsImageList = new System.Windows.Forms.ImageList(this.components);
            this.uiTabSchemas = new Janus.Windows.UI.Tab.UITab();
            this.uiCommandManager1 = new Janus.Windows.UI.CommandBars.UICommandManager(this.components);
            this.BottomRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.mainMenu = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmFile1 = new Janus.Windows.UI.CommandBars.UICommand("cmFile");
            this.cmEdit1 = new Janus.Windows.UI.CommandBars.UICommand("cmEdit");
            this.cmView1 = new Janus.Windows.UI.CommandBars.UICommand("cmView");
            this.cmSelection1 = new Janus.Windows.UI.CommandBars.UICommand("cmSelection");
            this.cmFormat1 = new Janus.Windows.UI.CommandBars.UICommand("cmFormat");
            this.openSaveToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmSave3 = new Janus.Windows.UI.CommandBars.UICommand("cmSave");
            this.cmPanel2 = new Janus.Windows.UI.CommandBars.UICommand("cmPanel");
            this.alignToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmLefts2 = new Janus.Windows.UI.CommandBars.UICommand("cmLefts");
            this.cmCenters3 = new Janus.Windows.UI.CommandBars.UICommand("cmCenters");
            this.cmRights2 = new Janus.Windows.UI.CommandBars.UICommand("cmRights");
            this.Separator5 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmTops2 = new Janus.Windows.UI.CommandBars.UICommand("cmTops");
            this.cmMiddles2 = new Janus.Windows.UI.CommandBars.UICommand("cmMiddles");
            this.cmBottoms2 = new Janus.Windows.UI.CommandBars.UICommand("cmBottoms");
            this.sizeToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmWidth2 = new Janus.Windows.UI.CommandBars.UICommand("cmWidth");
            this.cmHeight2 = new Janus.Windows.UI.CommandBars.UICommand("cmHeight");
            this.cmBooth2 = new Janus.Windows.UI.CommandBars.UICommand("cmBooth");
            this.hSToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmHSMakeEqual2 = new Janus.Windows.UI.CommandBars.UICommand("cmHSMakeEqual");
            this.cmHSIncrease3 = new Janus.Windows.UI.CommandBars.UICommand("cmHSIncrease");
            this.cmHSDecrease3 = new Janus.Windows.UI.CommandBars.UICommand("cmHSDecrease");
            this.cmHSremove1 = new Janus.Windows.UI.CommandBars.UICommand("cmHSRemove");
            this.vSToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmVSMakeEqual2 = new Janus.Windows.UI.CommandBars.UICommand("cmVSMakeEqual");
            this.cmVSIncrease2 = new Janus.Windows.UI.CommandBars.UICommand("cmVSIncrease");
            this.cmVSDecrease2 = new Janus.Windows.UI.CommandBars.UICommand("cmVSDecrease");
            this.cmVSremove1 = new Janus.Windows.UI.CommandBars.UICommand("cmVSRemove");
            this.viewToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmZoomIn1 = new Janus.Windows.UI.CommandBars.UICommand("cmZoomIn");
            this.cmZoomOut1 = new Janus.Windows.UI.CommandBars.UICommand("cmZoomOut");
            this.cmZoom2 = new Janus.Windows.UI.CommandBars.UICommand("cmZoom");
            this.Separator14 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmFitToWidth2 = new Janus.Windows.UI.CommandBars.UICommand("cmFitToWidth");
            this.cmFitToHeight2 = new Janus.Windows.UI.CommandBars.UICommand("cmFitToHeight");
            this.Separator18 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmShowLayers1 = new Janus.Windows.UI.CommandBars.UICommand("cmShowLayers");
            this.copyPasteToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmCut2 = new Janus.Windows.UI.CommandBars.UICommand("cmCut");
            this.cmCopy2 = new Janus.Windows.UI.CommandBars.UICommand("cmCopy");
            this.cmPaste2 = new Janus.Windows.UI.CommandBars.UICommand("cmPaste");
            this.cmDelete2 = new Janus.Windows.UI.CommandBars.UICommand("cmDelete");
            this.selectionToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmInvert2 = new Janus.Windows.UI.CommandBars.UICommand("cmInvert");
            this.cmClear2 = new Janus.Windows.UI.CommandBars.UICommand("cmClear");
            this.cmSelectAll3 = new Janus.Windows.UI.CommandBars.UICommand("cmSelectAll");
            this.Separator16 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmGadgetList2 = new Janus.Windows.UI.CommandBars.UICommand("cmGadgetList");
            this.cmFile = new Janus.Windows.UI.CommandBars.UICommand("cmFile");
            this.cmNew1 = new Janus.Windows.UI.CommandBars.UICommand("cmNew");
            this.cmAddExistingProject3 = new Janus.Windows.UI.CommandBars.UICommand("cmAddExistingProject");
            this.cmSave1 = new Janus.Windows.UI.CommandBars.UICommand("cmSave");
            this.cmSaveAs1 = new Janus.Windows.UI.CommandBars.UICommand("cmSaveAs");
            this.cmTestTouchScreen1 = new Janus.Windows.UI.CommandBars.UICommand("cmTestTouchScreen");
            this.cmConnectAndRetrieveVariables3 = new Janus.Windows.UI.CommandBars.UICommand("cmConnectAndRetrieveVariables");
            this.cmExportToWeb2 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToWeb");
            this.cmClosePanel1 = new Janus.Windows.UI.CommandBars.UICommand("cmClosePanel");
            this.cmDuplicatePanel1 = new Janus.Windows.UI.CommandBars.UICommand("cmDuplicatePanel");
            this.cmCloseProject1 = new Janus.Windows.UI.CommandBars.UICommand("cmCloseProject");
            this.cmProjectProperties6 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.cmProjectAlarmsConfiguration2 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectAlarmsConfiguration");
            this.cmExportConfigFile1 = new Janus.Windows.UI.CommandBars.UICommand("cmExportConfigFile");
            this.cmTouchscreenConfiguration1 = new Janus.Windows.UI.CommandBars.UICommand("cmTouchscreenConfiguration");
            this.cmNew = new Janus.Windows.UI.CommandBars.UICommand("cmNew");
            this.cmPanel1 = new Janus.Windows.UI.CommandBars.UICommand("cmPanel");
            this.cmPanel = new Janus.Windows.UI.CommandBars.UICommand("cmPanel");
            this.cmTestTouchScreen = new Janus.Windows.UI.CommandBars.UICommand("cmTestTouchScreen");
            this.cmSave = new Janus.Windows.UI.CommandBars.UICommand("cmSave");
            this.cmCloseProject = new Janus.Windows.UI.CommandBars.UICommand("cmCloseProject");
            this.cmEdit = new Janus.Windows.UI.CommandBars.UICommand("cmEdit");
            this.cmCut1 = new Janus.Windows.UI.CommandBars.UICommand("cmCut");
            this.cmCopy1 = new Janus.Windows.UI.CommandBars.UICommand("cmCopy");
            this.cmPaste1 = new Janus.Windows.UI.CommandBars.UICommand("cmPaste");
            this.cmDelete1 = new Janus.Windows.UI.CommandBars.UICommand("cmDelete");
            this.Separator1 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmRenameVariables1 = new Janus.Windows.UI.CommandBars.UICommand("cmRenameVariables");
            this.cmCopy = new Janus.Windows.UI.CommandBars.UICommand("cmCopy");
            this.cmPaste = new Janus.Windows.UI.CommandBars.UICommand("cmPaste");
            this.cmCut = new Janus.Windows.UI.CommandBars.UICommand("cmCut");
            this.cmSelectAll = new Janus.Windows.UI.CommandBars.UICommand("cmSelectAll");
            this.cmDelete = new Janus.Windows.UI.CommandBars.UICommand("cmDelete");
            this.lbAlign = new Janus.Windows.UI.CommandBars.UICommand("cmAlign");
            this.cmLefts = new Janus.Windows.UI.CommandBars.UICommand("cmLefts");
            this.cmCenters = new Janus.Windows.UI.CommandBars.UICommand("cmCenters");
            this.cmRights = new Janus.Windows.UI.CommandBars.UICommand("cmRights");
            this.cmTops = new Janus.Windows.UI.CommandBars.UICommand("cmTops");
            this.cmMiddles = new Janus.Windows.UI.CommandBars.UICommand("cmMiddles");
            this.cmBottoms = new Janus.Windows.UI.CommandBars.UICommand("cmBottoms");
            this.lbMakeSameSize = new Janus.Windows.UI.CommandBars.UICommand("cmMakeSameSize");
            this.cmWidth = new Janus.Windows.UI.CommandBars.UICommand("cmWidth");
            this.cmHeight = new Janus.Windows.UI.CommandBars.UICommand("cmHeight");
            this.cmBooth = new Janus.Windows.UI.CommandBars.UICommand("cmBooth");
            this.lbHorizontalSpacing = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.cmHSMakeEqual = new Janus.Windows.UI.CommandBars.UICommand("cmHSMakeEqual");
            this.cmHSIncrease = new Janus.Windows.UI.CommandBars.UICommand("cmHSIncrease");
            this.cmHSDecrease = new Janus.Windows.UI.CommandBars.UICommand("cmHSDecrease");
            this.lbVerticalSpacing = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.cmVSMakeEqual = new Janus.Windows.UI.CommandBars.UICommand("cmVSMakeEqual");
            this.cmVSIncrease = new Janus.Windows.UI.CommandBars.UICommand("cmVSIncrease");
            this.cmVSDecrease = new Janus.Windows.UI.CommandBars.UICommand("cmVSDecrease");
            this.cmFormat = new Janus.Windows.UI.CommandBars.UICommand("cmFormat");
            this.cmAlign1 = new Janus.Windows.UI.CommandBars.UICommand("cmAlign");
            this.Separator2 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmLefts1 = new Janus.Windows.UI.CommandBars.UICommand("cmLefts");
            this.cmCenters1 = new Janus.Windows.UI.CommandBars.UICommand("cmCenters");
            this.cmRights1 = new Janus.Windows.UI.CommandBars.UICommand("cmRights");
            this.Separator6 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmTops1 = new Janus.Windows.UI.CommandBars.UICommand("cmTops");
            this.cmMiddles1 = new Janus.Windows.UI.CommandBars.UICommand("cmMiddles");
            this.cmBottoms1 = new Janus.Windows.UI.CommandBars.UICommand("cmBottoms");
            this.Separator7 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmMakeSameSize1 = new Janus.Windows.UI.CommandBars.UICommand("cmMakeSameSize");
            this.Separator8 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmWidth1 = new Janus.Windows.UI.CommandBars.UICommand("cmWidth");
            this.cmHeight1 = new Janus.Windows.UI.CommandBars.UICommand("cmHeight");
            this.cmBooth1 = new Janus.Windows.UI.CommandBars.UICommand("cmBooth");
            this.Separator9 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmHorizontalSpacing6 = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.Separator10 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmHSMakeEqual1 = new Janus.Windows.UI.CommandBars.UICommand("cmHSMakeEqual");
            this.cmHSIncrease1 = new Janus.Windows.UI.CommandBars.UICommand("cmHSIncrease");
            this.cmHSDecrease1 = new Janus.Windows.UI.CommandBars.UICommand("cmHSDecrease");
            this.cmHSremove3 = new Janus.Windows.UI.CommandBars.UICommand("cmHSRemove");
            this.Separator11 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmVerticalSpacing7 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.Separator12 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmVSMakeEqual1 = new Janus.Windows.UI.CommandBars.UICommand("cmVSMakeEqual");
            this.cmVSIncrease1 = new Janus.Windows.UI.CommandBars.UICommand("cmVSIncrease");
            this.cmVSDecrease1 = new Janus.Windows.UI.CommandBars.UICommand("cmVSDecrease");
            this.cmVSremove3 = new Janus.Windows.UI.CommandBars.UICommand("cmVSRemove");
            this.cmZoomIn = new Janus.Windows.UI.CommandBars.UICommand("cmZoomIn");
            this.cmZoomOut = new Janus.Windows.UI.CommandBars.UICommand("cmZoomOut");
            this.cmClosePanel = new Janus.Windows.UI.CommandBars.UICommand("cmClosePanel");
            this.cmProjectProperties = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.cmAddExistingProject = new Janus.Windows.UI.CommandBars.UICommand("cmAddExistingProject");
            this.cmExportToWeb = new Janus.Windows.UI.CommandBars.UICommand("cmExport");
            this.cmExportToWeb6 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToWeb");
            this.cmExportToMiniWeb3 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToMiniWeb");
            this.cmHSremove = new Janus.Windows.UI.CommandBars.UICommand("cmHSRemove");
            this.cmVSremove = new Janus.Windows.UI.CommandBars.UICommand("cmVSRemove");
            this.cmSelection = new Janus.Windows.UI.CommandBars.UICommand("cmSelection");
            this.cmInvert1 = new Janus.Windows.UI.CommandBars.UICommand("cmInvert");
            this.cmClear1 = new Janus.Windows.UI.CommandBars.UICommand("cmClear");
            this.Separator13 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmGadgetList1 = new Janus.Windows.UI.CommandBars.UICommand("cmGadgetList");
            this.cmSelectAll2 = new Janus.Windows.UI.CommandBars.UICommand("cmSelectAll");
            this.cmInvert = new Janus.Windows.UI.CommandBars.UICommand("cmInvert");
            this.cmClear = new Janus.Windows.UI.CommandBars.UICommand("cmClear");
            this.cmGadgetList = new Janus.Windows.UI.CommandBars.UICommand("cmGadgetList");
            this.cmShowLayers = new Janus.Windows.UI.CommandBars.UICommand("cmShowLayers");
            this.cmView = new Janus.Windows.UI.CommandBars.UICommand("cmView");
            this.cmZoomIn2 = new Janus.Windows.UI.CommandBars.UICommand("cmZoomIn");
            this.cmZoomOut2 = new Janus.Windows.UI.CommandBars.UICommand("cmZoomOut");
            this.cmZoom3 = new Janus.Windows.UI.CommandBars.UICommand("cmZoom");
            this.Separator15 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmFitToWidth3 = new Janus.Windows.UI.CommandBars.UICommand("cmFitToWidth");
            this.cmFitToHeight3 = new Janus.Windows.UI.CommandBars.UICommand("cmFitToHeight");
            this.Separator19 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmShowLayers2 = new Janus.Windows.UI.CommandBars.UICommand("cmShowLayers");
            this.cmAlarmsConfiguration = new Janus.Windows.UI.CommandBars.UICommand("cmProjectAlarmsConfiguration");
            this.cmConnectAndRetrieveVariables = new Janus.Windows.UI.CommandBars.UICommand("cmConnectAndRetrieveVariables");
            this.cmExportToWeb3 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToWeb");
            this.cmExportToMiniWeb = new Janus.Windows.UI.CommandBars.UICommand("cmExportToMiniWeb");
            this.cmDuplicatePanel = new Janus.Windows.UI.CommandBars.UICommand("cmDuplicatePanel");
            this.cmRenameVariables = new Janus.Windows.UI.CommandBars.UICommand("cmRenameVariables");
            this.cmSaveAs = new Janus.Windows.UI.CommandBars.UICommand("cmSaveAs");
            this.cmZoom = new Janus.Windows.UI.CommandBars.UICommand("cmZoom");
            this.cmFitToWidth = new Janus.Windows.UI.CommandBars.UICommand("cmFitToWidth");
            this.cmFitToHeight = new Janus.Windows.UI.CommandBars.UICommand("cmFitToHeight");
            this.cmExportConfigFile = new Janus.Windows.UI.CommandBars.UICommand("cmExportConfigFile");
            this.cmTouchscreenConfiguration = new Janus.Windows.UI.CommandBars.UICommand("cmTouchscreenConfiguration");
            this.LeftRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.RightRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.TopRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.cmHorizontalSpacing1 = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.cmVerticalSpacing1 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.Separator3 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.Separator4 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmHorizontalSpacing2 = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.cmVerticalSpacing2 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.cmHorizontalSpacing3 = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.cmVerticalSpacing3 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.cmHorizontalSpacing4 = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.cmVerticalSpacing4 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.cmVerticalSpacing5 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.cmHorizontalSpacing5 = new Janus.Windows.UI.CommandBars.UICommand("cmHorizontalSpacing");
            this.cmVerticalSpacing6 = new Janus.Windows.UI.CommandBars.UICommand("cmVerticalSpacing");
            this.cmHSIncrease2 = new Janus.Windows.UI.CommandBars.UICommand("cmHSIncrease");
            this.cmHSDecrease2 = new Janus.Windows.UI.CommandBars.UICommand("cmHSDecrease");
            this.cmCenters2 = new Janus.Windows.UI.CommandBars.UICommand("cmCenters");
            this.cmProjectProperties1 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.cmProjectProperties2 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.cmProjectProperties3 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.cmProjectProperties4 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.cmProjectProperties5 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectProperties");
            this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
            this.cmAddExistingProject1 = new Janus.Windows.UI.CommandBars.UICommand("cmAddExistingProject");
            this.cmAddExistingProject2 = new Janus.Windows.UI.CommandBars.UICommand("cmAddExistingProject");
            this.cmExportToWeb1 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToWeb");
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.cmHSremove2 = new Janus.Windows.UI.CommandBars.UICommand("cmHSremove");
            this.cmVSremove2 = new Janus.Windows.UI.CommandBars.UICommand("cmVSremove");
            this.cmProjectAlarmsConfiguration1 = new Janus.Windows.UI.CommandBars.UICommand("cmProjectAlarmsConfiguration");
            this.cmConnectAndRetrieveVariables1 = new Janus.Windows.UI.CommandBars.UICommand("cmConnectAndRetrieveVariables");
            this.cmConnectAndRetrieveVariables2 = new Janus.Windows.UI.CommandBars.UICommand("cmConnectAndRetrieveVariables");
            this.cmExportToWeb4 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToWeb");
            this.cmExportToMiniWeb1 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToMiniWeb");
            this.cmExportToWeb5 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToWeb");
            this.cmExportToMiniWeb2 = new Janus.Windows.UI.CommandBars.UICommand("cmExportToMiniWeb");
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.cmZoom1 = new Janus.Windows.UI.CommandBars.UICommand("cmZoom");
            this.cmFitToWidth1 = new Janus.Windows.UI.CommandBars.UICommand("cmFitToWidth");
            this.cmFitToHeight1 = new Janus.Windows.UI.CommandBars.UICommand("cmFitToHeight");
            this.Separator17 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelGroup1)).BeginInit();
            this.uiPanelGroup1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelGroup2)).BeginInit();
            this.uiPanelGroup2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiPropertiesPanlel)).BeginInit();
            this.uiPropertiesPanlel.SuspendLayout();
            this.uiPropertiesPanlelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelSchemProps)).BeginInit();
            this.uiPanelSchemProps.SuspendLayout();
            this.uiPanelSchemPropsContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiValueCollectionProps)).BeginInit();
            this.uiValueCollectionProps.SuspendLayout();
            this.uiValueCollectionPropsContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiGadgetsPanel)).BeginInit();
            this.uiGadgetsPanel.SuspendLayout();
            this.uiGadgetsPanelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiTabSchemas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiCommandManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.openSaveToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.alignToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sizeToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hSToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vSToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.copyPasteToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectionToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).BeginInit();
            this.TopRebar1.SuspendLayout();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // uiPanelManager1
            // 
            this.uiPanelManager1.BackColorGradientAutoHideStrip = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
            this.uiPanelManager1.ContainerControl = this;
            this.uiPanelGroup1.Id = new System.Guid("3e08aa01-bca7-49ed-9c9f-49eccee3c451");
            this.uiPanelGroup2.Id = new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f");
            this.uiPropertiesPanlel.Id = new System.Guid("c49e2c8b-5312-45d0-9d69-da4651a1728d");
            this.uiPanelGroup2.Panels.Add(this.uiPropertiesPanlel);
            this.uiPanelSchemProps.Id = new System.Guid("7b1206ac-c9dc-452e-898a-b9facfe3b9da");
            this.uiPanelGroup2.Panels.Add(this.uiPanelSchemProps);
            this.uiPanelGroup1.Panels.Add(this.uiPanelGroup2);
            this.uiValueCollectionProps.Id = new System.Guid("72459809-13d3-4d3c-ae11-b4342eddd26c");
            this.uiPanelGroup1.Panels.Add(this.uiValueCollectionProps);
            this.uiPanelManager1.Panels.Add(this.uiPanelGroup1);
            this.uiGadgetsPanel.Id = new System.Guid("fff1bddd-5374-4c7e-829d-8fa59ce43a6d");
            this.uiPanelManager1.Panels.Add(this.uiGadgetsPanel);
            this.uiPanelManager1.BeginPanelInfo();
            this.uiPanelManager1.AddDockPanelInfo(new System.Guid("3e08aa01-bca7-49ed-9c9f-49eccee3c451"), Janus.Windows.UI.Dock.PanelGroupStyle.VerticalTiles, Janus.Windows.UI.Dock.PanelDockStyle.Right, false, new System.Drawing.Size(270, 634), true);
            this.uiPanelManager1.AddDockPanelInfo(new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), new System.Guid("3e08aa01-bca7-49ed-9c9f-49eccee3c451"), Janus.Windows.UI.Dock.PanelGroupStyle.Tab, false, 292, true);
            this.uiPanelManager1.AddDockPanelInfo(new System.Guid("c49e2c8b-5312-45d0-9d69-da4651a1728d"), new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), -1, true);
            this.uiPanelManager1.AddDockPanelInfo(new System.Guid("7b1206ac-c9dc-452e-898a-b9facfe3b9da"), new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), -1, true);
            this.uiPanelManager1.AddDockPanelInfo(new System.Guid("72459809-13d3-4d3c-ae11-b4342eddd26c"), new System.Guid("3e08aa01-bca7-49ed-9c9f-49eccee3c451"), 261, true);
            this.uiPanelManager1.AddDockPanelInfo(new System.Guid("fff1bddd-5374-4c7e-829d-8fa59ce43a6d"), Janus.Windows.UI.Dock.PanelDockStyle.Left, new System.Drawing.Size(114, 634), true);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("dea472f5-57b2-4ec0-8df7-c88d51e7532c"), new System.Drawing.Point(-1, -1), new System.Drawing.Size(-1, -1), false);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("fff1bddd-5374-4c7e-829d-8fa59ce43a6d"), new System.Drawing.Point(-1, -1), new System.Drawing.Size(-1, -1), false);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("c79d6ecd-8228-4c6b-8f9b-d572e138cb43"), new System.Drawing.Point(-1, -1), new System.Drawing.Size(-1, -1), false);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), Janus.Windows.UI.Dock.PanelGroupStyle.Tab, false, new System.Drawing.Point(581, 326), new System.Drawing.Size(200, 200), false);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("c49e2c8b-5312-45d0-9d69-da4651a1728d"), new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), -1, false);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("7b1206ac-c9dc-452e-898a-b9facfe3b9da"), new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), -1, false);
            this.uiPanelManager1.AddFloatingPanelInfo(new System.Guid("72459809-13d3-4d3c-ae11-b4342eddd26c"), new System.Guid("6b2c7024-00a2-48c7-91b0-7425f754770f"), -1, false);
            this.uiPanelManager1.EndPanelInfo();
            // 
            // uiPanelGroup1
            // 
            this.uiPanelGroup1.Location = new System.Drawing.Point(755, 85);
            this.uiPanelGroup1.Name = "uiPanelGroup1";
            this.uiPanelGroup1.Size = new System.Drawing.Size(270, 634);
            this.uiPanelGroup1.TabIndex = 5;
            // 
            // uiPanelGroup2
            // 
            this.uiPanelGroup2.CloseButtonVisible = Janus.Windows.UI.InheritableBoolean.False;
            this.uiPanelGroup2.FloatingLocation = new System.Drawing.Point(581, 326);
            this.uiPanelGroup2.GroupStyle = Janus.Windows.UI.Dock.PanelGroupStyle.Tab;
            this.uiPanelGroup2.Location = new System.Drawing.Point(4, 0);
            this.uiPanelGroup2.Name = "uiPanelGroup2";
            this.uiPanelGroup2.SelectedPanel = this.uiPanelSchemProps;
            this.uiPanelGroup2.Size = new System.Drawing.Size(266, 333);
            this.uiPanelGroup2.TabIndex = 0;
            // 
            // uiPropertiesPanlel
            // 
            this.uiPropertiesPanlel.CloseButtonVisible = Janus.Windows.UI.InheritableBoolean.False;
            this.uiPropertiesPanlel.InnerContainer = this.uiPropertiesPanlelContainer;
            this.uiPropertiesPanlel.Location = new System.Drawing.Point(0, 0);
            this.uiPropertiesPanlel.Name = "uiPropertiesPanlel";
            this.uiPropertiesPanlel.Size = new System.Drawing.Size(266, 314);
            this.uiPropertiesPanlel.TabIndex = 4;
            this.uiPropertiesPanlel.Text = "Selected Gadget Properties";
            // 
            // uiPropertiesPanlelContainer
            // 
            this.uiPropertiesPanlelContainer.Controls.Add(this.pgExistingGadgetProp);
            this.uiPropertiesPanlelContainer.Location = new System.Drawing.Point(1, 24);
            this.uiPropertiesPanlelContainer.Name = "uiPropertiesPanlelContainer";
            this.uiPropertiesPanlelContainer.Size = new System.Drawing.Size(264, 290);
            this.uiPropertiesPanlelContainer.TabIndex = 0;
            // 
            // pgExistingGadgetProp
            // 
            this.pgExistingGadgetProp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgExistingGadgetProp.Location = new System.Drawing.Point(0, 0);
            this.pgExistingGadgetProp.Name = "pgExistingGadgetProp";
            this.pgExistingGadgetProp.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.pgExistingGadgetProp.Size = new System.Drawing.Size(264, 290);
            this.pgExistingGadgetProp.TabIndex = 1;
            this.pgExistingGadgetProp.Leave += new System.EventHandler(this.pgExistingGadgetProp_Leave);
            this.pgExistingGadgetProp.Enter += new System.EventHandler(this.pgExistingGadgetProp_Enter);
            this.pgExistingGadgetProp.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgExistingGadgetProp_PropertyValueChanged);
            // 
            // uiPanelSchemProps
            // 
            this.uiPanelSchemProps.CloseButtonVisible = Janus.Windows.UI.InheritableBoolean.False;
            this.uiPanelSchemProps.InnerContainer = this.uiPanelSchemPropsContainer;
            this.uiPanelSchemProps.Location = new System.Drawing.Point(0, 0);
            this.uiPanelSchemProps.Name = "uiPanelSchemProps";
            this.uiPanelSchemProps.Size = new System.Drawing.Size(266, 314);
            this.uiPanelSchemProps.TabIndex = 4;
            this.uiPanelSchemProps.Text = "Panel Properties";
            // 
            // uiPanelSchemPropsContainer
            // 
            this.uiPanelSchemPropsContainer.Controls.Add(this.pgSchemaProperties);
            this.uiPanelSchemPropsContainer.Location = new System.Drawing.Point(1, 24);
            this.uiPanelSchemPropsContainer.Name = "uiPanelSchemPropsContainer";
            this.uiPanelSchemPropsContainer.Size = new System.Drawing.Size(264, 290);
            this.uiPanelSchemPropsContainer.TabIndex = 0;
            // 
            // pgSchemaProperties
            // 
            this.pgSchemaProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgSchemaProperties.Location = new System.Drawing.Point(0, 0);
            this.pgSchemaProperties.Name = "pgSchemaProperties";
            this.pgSchemaProperties.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.pgSchemaProperties.Size = new System.Drawing.Size(264, 290);
            this.pgSchemaProperties.TabIndex = 0;
            this.pgSchemaProperties.Leave += new System.EventHandler(this.pgExistingGadgetProp_Leave);
            this.pgSchemaProperties.Enter += new System.EventHandler(this.pgExistingGadgetProp_Enter);
            this.pgSchemaProperties.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgSchemaProperties_PropertyValueChanged);
            // 
            // uiValueCollectionProps
            // 
            this.uiValueCollectionProps.CloseButtonVisible = Janus.Windows.UI.InheritableBoolean.False;
            this.uiValueCollectionProps.InnerContainer = this.uiValueCollectionPropsContainer;
            this.uiValueCollectionProps.Location = new System.Drawing.Point(4, 337);
            this.uiValueCollectionProps.Name = "uiValueCollectionProps";
            this.uiValueCollectionProps.Size = new System.Drawing.Size(266, 297);
            this.uiValueCollectionProps.TabIndex = 4;
            this.uiValueCollectionProps.Text = "Visual Attributes";
            // 
            // uiValueCollectionPropsContainer
            // 
            this.uiValueCollectionPropsContainer.Controls.Add(this.pgVisualAttributes);
            this.uiValueCollectionPropsContainer.Location = new System.Drawing.Point(1, 23);
            this.uiValueCollectionPropsContainer.Name = "uiValueCollectionPropsContainer";
            this.uiValueCollectionPropsContainer.Size = new System.Drawing.Size(264, 273);
            this.uiValueCollectionPropsContainer.TabIndex = 0;
            // 
            // pgVisualAttributes
            // 
            this.pgVisualAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgVisualAttributes.Location = new System.Drawing.Point(0, 0);
            this.pgVisualAttributes.Name = "pgVisualAttributes";
            this.pgVisualAttributes.Size = new System.Drawing.Size(264, 273);
            this.pgVisualAttributes.TabIndex = 0;
            this.pgVisualAttributes.Leave += new System.EventHandler(this.pgValueContainer_Leave);
            this.pgVisualAttributes.Enter += new System.EventHandler(this.pgValueContainer_Enter);
            // 
            // uiGadgetsPanel
            // 
            this.uiGadgetsPanel.CloseButtonVisible = Janus.Windows.UI.InheritableBoolean.False;
            this.uiGadgetsPanel.InnerContainer = this.uiGadgetsPanelContainer;
            this.uiGadgetsPanel.Location = new System.Drawing.Point(3, 85);
            this.uiGadgetsPanel.Name = "uiGadgetsPanel";
            this.uiGadgetsPanel.Size = new System.Drawing.Size(114, 634);
            this.uiGadgetsPanel.TabIndex = 4;
            this.uiGadgetsPanel.Text = "Gadgets";
            // 
            // uiGadgetsPanelContainer
            // 
            this.uiGadgetsPanelContainer.Controls.Add(this.lvGadgets);
            this.uiGadgetsPanelContainer.Location = new System.Drawing.Point(1, 23);
            this.uiGadgetsPanelContainer.Name = "uiGadgetsPanelContainer";
            this.uiGadgetsPanelContainer.Size = new System.Drawing.Size(108, 610);
            this.uiGadgetsPanelContainer.TabIndex = 0;
            // 
            // lvGadgets
            // 
            this.lvGadgets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvGadgets.Location = new System.Drawing.Point(0, 0);
            this.lvGadgets.MultiSelect = false;
            this.lvGadgets.Name = "lvGadgets";
            this.lvGadgets.Size = new System.Drawing.Size(108, 610);
            this.lvGadgets.TabIndex = 0;
            this.lvGadgets.UseCompatibleStateImageBehavior = false;
            this.lvGadgets.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvGadgets_MouseDoubleClick);
            this.lvGadgets.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvGadgets_MouseDown);
            // 
            // gadgetsImageList
            // 
            this.gadgetsImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.gadgetsImageList.ImageSize = new System.Drawing.Size(32, 32);
            this.gadgetsImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // uiTabSchemas
            // 
            this.uiTabSchemas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiTabSchemas.Location = new System.Drawing.Point(117, 85);
            this.uiTabSchemas.MultiLine = true;
            this.uiTabSchemas.Name = "uiTabSchemas";
            this.uiTabSchemas.Size = new System.Drawing.Size(638, 634);
            this.uiTabSchemas.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.uiTabSchemas.TabIndex = 2;
            this.uiTabSchemas.TextOrientation = Janus.Windows.UI.Tab.TextOrientation.VerticalLeft;
            this.uiTabSchemas.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2003;
            this.uiTabSchemas.TabClosed += new Janus.Windows.UI.Tab.TabEventHandler(this.uiTab1_TabClosed);
            this.uiTabSchemas.SelectedTabChanged += new Janus.Windows.UI.Tab.TabEventHandler(this.uiTab1_SelectedTabChanged);
            this.uiTabSchemas.MouseClick += new System.Windows.Forms.MouseEventHandler(this.uiTab1_MouseClick);
            // 
            // uiCommandManager1
            // 
            this.uiCommandManager1.BottomRebar = this.BottomRebar1;
            this.uiCommandManager1.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.mainMenu,
            this.openSaveToolBar,
            this.alignToolBar,
            this.sizeToolBar,
            this.hSToolBar,
            this.vSToolBar,
            this.viewToolBar,
            this.copyPasteToolBar,
            this.selectionToolBar});
            this.uiCommandManager1.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmFile,
            this.cmNew,
            this.cmPanel,
            this.cmTestTouchScreen,
            this.cmSave,
            this.cmCloseProject,
            this.cmEdit,
            this.cmCopy,
            this.cmPaste,
            this.cmCut,
            this.cmSelectAll,
            this.cmDelete,
            this.lbAlign,
            this.cmLefts,
            this.cmCenters,
            this.cmRights,
            this.cmTops,
            this.cmMiddles,
            this.cmBottoms,
            this.lbMakeSameSize,
            this.cmWidth,
            this.cmHeight,
            this.cmBooth,
            this.lbHorizontalSpacing,
            this.cmHSMakeEqual,
            this.cmHSIncrease,
            this.cmHSDecrease,
            this.lbVerticalSpacing,
            this.cmVSMakeEqual,
            this.cmVSIncrease,
            this.cmVSDecrease,
            this.cmFormat,
            this.cmZoomIn,
            this.cmZoomOut,
            this.cmClosePanel,
            this.cmProjectProperties,
            this.cmAddExistingProject,
            this.cmExportToWeb,
            this.cmHSremove,
            this.cmVSremove,
            this.cmSelection,
            this.cmInvert,
            this.cmClear,
            this.cmGadgetList,
            this.cmShowLayers,
            this.cmView,
            this.cmAlarmsConfiguration,
            this.cmConnectAndRetrieveVariables,
            this.cmExportToWeb3,
            this.cmExportToMiniWeb,
            this.cmDuplicatePanel,
            this.cmRenameVariables,
            this.cmSaveAs,
            this.cmZoom,
            this.cmFitToWidth,
            this.cmFitToHeight,
            this.cmExportConfigFile,
            this.cmTouchscreenConfiguration});
            this.uiCommandManager1.ContainerControl = this;
            this.uiCommandManager1.Id = new System.Guid("c50343e9-3d96-4518-b1ab-d7c80a42aa06");
            this.uiCommandManager1.LeftRebar = this.LeftRebar1;
            this.uiCommandManager1.RightRebar = this.RightRebar1;
            this.uiCommandManager1.ShortcutBehavior = Janus.Windows.UI.CommandBars.ShortcutBehavior.OnlyWhenMainFormIsActive;
            this.uiCommandManager1.TopRebar = this.TopRebar1;
            this.uiCommandManager1.CommandClick += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.uiCommandManager1_CommandClick);
            // 
            // BottomRebar1
            // 
            this.BottomRebar1.CommandManager = this.uiCommandManager1;
            this.BottomRebar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomRebar1.Location = new System.Drawing.Point(0, 0);
            this.BottomRebar1.Name = "BottomRebar1";
            this.BottomRebar1.Size = new System.Drawing.Size(0, 0);
            // 
            // mainMenu
            // 
            this.mainMenu.CommandBarType = Janus.Windows.UI.CommandBars.CommandBarType.MenuBar;
            this.mainMenu.CommandManager = this.uiCommandManager1;
            this.mainMenu.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmFile1,
            this.cmEdit1,
            this.cmView1,
            this.cmSelection1,
            this.cmFormat1});
            this.mainMenu.Key = "cmMainMenu";
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.MergeRowOrder = 0;
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.RowIndex = 0;
            this.mainMenu.Size = new System.Drawing.Size(1028, 26);
            this.mainMenu.Text = "Main Menu";
            this.mainMenu.CommandClick += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.cmMainMenu_CommandClick);
            // 
            // cmFile1
            // 
            this.cmFile1.Key = "cmFile";
            this.cmFile1.Name = "cmFile1";
            // 
            // cmEdit1
            // 
            this.cmEdit1.Key = "cmEdit";
            this.cmEdit1.Name = "cmEdit1";
            // 
            // cmView1
            // 
            this.cmView1.Key = "cmView";
            this.cmView1.MergeOrder = 13;
            this.cmView1.Name = "cmView1";
            // 
            // cmSelection1
            // 
            this.cmSelection1.Key = "cmSelection";
            this.cmSelection1.MergeOrder = 18;
            this.cmSelection1.Name = "cmSelection1";
            // 
            // cmFormat1
            // 
            this.cmFormat1.Key = "cmFormat";
            this.cmFormat1.Name = "cmFormat1";
            // 
            // openSaveToolBar
            // 
            this.openSaveToolBar.CommandManager = this.uiCommandManager1;
            this.openSaveToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmSave3,
            this.cmPanel2});
            this.openSaveToolBar.CommandsStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.openSaveToolBar.FloatingLocation = new System.Drawing.Point(298, 211);
            this.openSaveToolBar.FloatingSize = new System.Drawing.Size(67, 22);
            this.openSaveToolBar.Key = "cmOpenSaveToolBar";
            this.openSaveToolBar.Location = new System.Drawing.Point(0, 26);
            this.openSaveToolBar.MergeRowOrder = 1;
            this.openSaveToolBar.Name = "openSaveToolBar";
            this.openSaveToolBar.RowIndex = 1;
            this.openSaveToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.openSaveToolBar.Size = new System.Drawing.Size(56, 28);
            this.openSaveToolBar.Text = "Main Menu";
            // 
            // cmSave3
            // 
            this.cmSave3.Key = "cmSave";
            this.cmSave3.Name = "cmSave3";
            // 
            // cmPanel2
            // 
            this.cmPanel2.Key = "cmPanel";
            this.cmPanel2.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmPanel2.Name = "cmPanel2";
            // 
            // alignToolBar
            // 
            this.alignToolBar.CommandManager = this.uiCommandManager1;
            this.alignToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmLefts2,
            this.cmCenters3,
            this.cmRights2,
            this.Separator5,
            this.cmTops2,
            this.cmMiddles2,
            this.cmBottoms2});
            this.alignToolBar.CommandsStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.alignToolBar.FloatingLocation = new System.Drawing.Point(28, 203);
            this.alignToolBar.FloatingSize = new System.Drawing.Size(138, 22);
            this.alignToolBar.Key = "cmAlignToolBar";
            this.alignToolBar.Location = new System.Drawing.Point(158, 26);
            this.alignToolBar.MergeRowOrder = 1;
            this.alignToolBar.Name = "alignToolBar";
            this.alignToolBar.RowIndex = 1;
            this.alignToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.alignToolBar.Size = new System.Drawing.Size(154, 28);
            this.alignToolBar.Text = "Align ToolBar";
            // 
            // cmLefts2
            // 
            this.cmLefts2.Key = "cmLefts";
            this.cmLefts2.Name = "cmLefts2";
            this.cmLefts2.ToolTipText = "Align Lefts (refers to leftmost object)";
            // 
            // cmCenters3
            // 
            this.cmCenters3.Key = "cmCenters";
            this.cmCenters3.Name = "cmCenters3";
            this.cmCenters3.ToolTipText = "Align Centers (refers to topmost object)";
            // 
            // cmRights2
            // 
            this.cmRights2.Key = "cmRights";
            this.cmRights2.Name = "cmRights2";
            this.cmRights2.ToolTipText = "Align Rights (refers to rightmost object)";
            // 
            // Separator5
            // 
            this.Separator5.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator5.Key = "Separator";
            this.Separator5.Name = "Separator5";
            // 
            // cmTops2
            // 
            this.cmTops2.Key = "cmTops";
            this.cmTops2.Name = "cmTops2";
            this.cmTops2.ToolTipText = "Align Tops (refers to topmost object)";
            // 
            // cmMiddles2
            // 
            this.cmMiddles2.Key = "cmMiddles";
            this.cmMiddles2.Name = "cmMiddles2";
            this.cmMiddles2.ToolTipText = "Align Middles  (refers to leftmost object)";
            // 
            // cmBottoms2
            // 
            this.cmBottoms2.Key = "cmBottoms";
            this.cmBottoms2.Name = "cmBottoms2";
            this.cmBottoms2.ToolTipText = "Align Bottoms  (refers to bottommost object)";
            // 
            // sizeToolBar
            // 
            this.sizeToolBar.CommandManager = this.uiCommandManager1;
            this.sizeToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmWidth2,
            this.cmHeight2,
            this.cmBooth2});
            this.sizeToolBar.CommandsStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.sizeToolBar.FloatingLocation = new System.Drawing.Point(513, 247);
            this.sizeToolBar.FloatingSize = new System.Drawing.Size(66, 22);
            this.sizeToolBar.Key = "cmSizeToolBar";
            this.sizeToolBar.Location = new System.Drawing.Point(516, 26);
            this.sizeToolBar.MergeRowOrder = 1;
            this.sizeToolBar.Name = "sizeToolBar";
            this.sizeToolBar.RowIndex = 1;
            this.sizeToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.sizeToolBar.Size = new System.Drawing.Size(79, 28);
            this.sizeToolBar.Text = "Make Same Size";
            // 
            // cmWidth2
            // 
            this.cmWidth2.Key = "cmWidth";
            this.cmWidth2.Name = "cmWidth2";
            this.cmWidth2.ToolTipText = "Make Same Width (refers to leftmost object)";
            // 
            // cmHeight2
            // 
            this.cmHeight2.Key = "cmHeight";
            this.cmHeight2.Name = "cmHeight2";
            this.cmHeight2.ToolTipText = "Make Same Height (refers to leftmost object)";
            // 
            // cmBooth2
            // 
            this.cmBooth2.Key = "cmBooth";
            this.cmBooth2.Name = "cmBooth2";
            this.cmBooth2.ToolTipText = "Make Same Size (refers to leftmost object)";
            // 
            // hSToolBar
            // 
            this.hSToolBar.CommandManager = this.uiCommandManager1;
            this.hSToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmHSMakeEqual2,
            this.cmHSIncrease3,
            this.cmHSDecrease3,
            this.cmHSremove1});
            this.hSToolBar.CommandsStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.hSToolBar.FloatingLocation = new System.Drawing.Point(129, 267);
            this.hSToolBar.FloatingSize = new System.Drawing.Size(63, 44);
            this.hSToolBar.Key = "cmHSToolBar";
            this.hSToolBar.Location = new System.Drawing.Point(312, 26);
            this.hSToolBar.MergeRowOrder = 1;
            this.hSToolBar.Name = "hSToolBar";
            this.hSToolBar.RowIndex = 1;
            this.hSToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.hSToolBar.Size = new System.Drawing.Size(102, 28);
            this.hSToolBar.Text = "Horizontal Spacing";
            // 
            // cmHSMakeEqual2
            // 
            this.cmHSMakeEqual2.Key = "cmHSMakeEqual";
            this.cmHSMakeEqual2.Name = "cmHSMakeEqual2";
            this.cmHSMakeEqual2.ToolTipText = "Make Horizontal Spacing Equal (places objects between leftmost and rightmost objec" +
                "ts in selection)";
            // 
            // cmHSIncrease3
            // 
            this.cmHSIncrease3.Key = "cmHSIncrease";
            this.cmHSIncrease3.Name = "cmHSIncrease3";
            this.cmHSIncrease3.ToolTipText = "Increase Horizontal Spacing";
            // 
            // cmHSDecrease3
            // 
            this.cmHSDecrease3.Key = "cmHSDecrease";
            this.cmHSDecrease3.Name = "cmHSDecrease3";
            this.cmHSDecrease3.ToolTipText = "Decrease Horizontal Spacing";
            // 
            // cmHSremove1
            // 
            this.cmHSremove1.Key = "cmHSRemove";
            this.cmHSremove1.Name = "cmHSremove1";
            // 
            // vSToolBar
            // 
            this.vSToolBar.CommandManager = this.uiCommandManager1;
            this.vSToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmVSMakeEqual2,
            this.cmVSIncrease2,
            this.cmVSDecrease2,
            this.cmVSremove1});
            this.vSToolBar.CommandsStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.vSToolBar.FloatingLocation = new System.Drawing.Point(441, 234);
            this.vSToolBar.FloatingSize = new System.Drawing.Size(63, 44);
            this.vSToolBar.Key = "cmVSToolBar";
            this.vSToolBar.Location = new System.Drawing.Point(414, 26);
            this.vSToolBar.MergeRowOrder = 1;
            this.vSToolBar.Name = "vSToolBar";
            this.vSToolBar.RowIndex = 1;
            this.vSToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.vSToolBar.Size = new System.Drawing.Size(102, 28);
            this.vSToolBar.Text = "Vertical Spacing";
            // 
            // cmVSMakeEqual2
            // 
            this.cmVSMakeEqual2.Key = "cmVSMakeEqual";
            this.cmVSMakeEqual2.Name = "cmVSMakeEqual2";
            this.cmVSMakeEqual2.ToolTipText = "Make Vertical Spacing Equal (places objects between topmost and bottommost objec" +
                "ts in selection)";
            // 
            // cmVSIncrease2
            // 
            this.cmVSIncrease2.Key = "cmVSIncrease";
            this.cmVSIncrease2.Name = "cmVSIncrease2";
            this.cmVSIncrease2.ToolTipText = "Increase Vertical Spacing";
            // 
            // cmVSDecrease2
            // 
            this.cmVSDecrease2.Key = "cmVSDecrease";
            this.cmVSDecrease2.Name = "cmVSDecrease2";
            this.cmVSDecrease2.ToolTipText = "Decrease Vertical Spacing";
            // 
            // cmVSremove1
            // 
            this.cmVSremove1.Key = "cmVSRemove";
            this.cmVSremove1.Name = "cmVSremove1";
            // 
            // viewToolBar
            // 
            this.viewToolBar.CommandManager = this.uiCommandManager1;
            this.viewToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmZoomIn1,
            this.cmZoomOut1,
            this.cmZoom2,
            this.Separator14,
            this.cmFitToWidth2,
            this.cmFitToHeight2,
            this.Separator18,
            this.cmShowLayers1});
            this.viewToolBar.Key = "cmZoomToolBar";
            this.viewToolBar.Location = new System.Drawing.Point(0, 54);
            this.viewToolBar.MergeRowOrder = 2;
            this.viewToolBar.Name = "viewToolBar";
            this.viewToolBar.RowIndex = 2;
            this.viewToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.viewToolBar.Size = new System.Drawing.Size(437, 28);
            this.viewToolBar.Text = "Zoom ToolBar";
            // 
            // cmZoomIn1
            // 
            this.cmZoomIn1.Enabled = Janus.Windows.UI.InheritableBoolean.False;
            this.cmZoomIn1.Key = "cmZoomIn";
            this.cmZoomIn1.Name = "cmZoomIn1";
            // 
            // cmZoomOut1
            // 
            this.cmZoomOut1.Enabled = Janus.Windows.UI.InheritableBoolean.False;
            this.cmZoomOut1.Key = "cmZoomOut";
            this.cmZoomOut1.Name = "cmZoomOut1";
            // 
            // cmZoom2
            // 
            this.cmZoom2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Text;
            this.cmZoom2.Key = "cmZoom";
            this.cmZoom2.Name = "cmZoom2";
            // 
            // Separator14
            // 
            this.Separator14.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator14.Key = "Separator";
            this.Separator14.Name = "Separator14";
            // 
            // cmFitToWidth2
            // 
            this.cmFitToWidth2.Key = "cmFitToWidth";
            this.cmFitToWidth2.Name = "cmFitToWidth2";
            // 
            // cmFitToHeight2
            // 
            this.cmFitToHeight2.Key = "cmFitToHeight";
            this.cmFitToHeight2.Name = "cmFitToHeight2";
            // 
            // Separator18
            // 
            this.Separator18.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator18.Key = "Separator";
            this.Separator18.Name = "Separator18";
            // 
            // cmShowLayers1
            // 
            this.cmShowLayers1.Key = "cmShowLayers";
            this.cmShowLayers1.Name = "cmShowLayers1";
            // 
            // copyPasteToolBar
            // 
            this.copyPasteToolBar.CommandManager = this.uiCommandManager1;
            this.copyPasteToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmCut2,
            this.cmCopy2,
            this.cmPaste2,
            this.cmDelete2});
            this.copyPasteToolBar.FloatingLocation = new System.Drawing.Point(39, 254);
            this.copyPasteToolBar.FloatingSize = new System.Drawing.Size(88, 22);
            this.copyPasteToolBar.Key = "cmCopyPasteToolBar";
            this.copyPasteToolBar.Location = new System.Drawing.Point(56, 26);
            this.copyPasteToolBar.MergeRowOrder = 1;
            this.copyPasteToolBar.Name = "copyPasteToolBar";
            this.copyPasteToolBar.RowIndex = 1;
            this.copyPasteToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.copyPasteToolBar.Size = new System.Drawing.Size(102, 28);
            this.copyPasteToolBar.Text = "CommandBar1";
            // 
            // cmCut2
            // 
            this.cmCut2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmCut2.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCut2.Icon")));
            this.cmCut2.Key = "cmCut";
            this.cmCut2.Name = "cmCut2";
            // 
            // cmCopy2
            // 
            this.cmCopy2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmCopy2.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCopy2.Icon")));
            this.cmCopy2.Key = "cmCopy";
            this.cmCopy2.Name = "cmCopy2";
            // 
            // cmPaste2
            // 
            this.cmPaste2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmPaste2.Icon = ((System.Drawing.Icon)(resources.GetObject("cmPaste2.Icon")));
            this.cmPaste2.Key = "cmPaste";
            this.cmPaste2.Name = "cmPaste2";
            // 
            // cmDelete2
            // 
            this.cmDelete2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmDelete2.Key = "cmDelete";
            this.cmDelete2.Name = "cmDelete2";
            // 
            // selectionToolBar
            // 
            this.selectionToolBar.CommandManager = this.uiCommandManager1;
            this.selectionToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmInvert2,
            this.cmClear2,
            this.cmSelectAll3,
            this.Separator16,
            this.cmGadgetList2});
            this.selectionToolBar.FloatingLocation = new System.Drawing.Point(216, 233);
            this.selectionToolBar.FloatingSize = new System.Drawing.Size(225, 22);
            this.selectionToolBar.Key = "cmSelectionToolBar";
            this.selectionToolBar.Location = new System.Drawing.Point(437, 54);
            this.selectionToolBar.MergeRowOrder = 2;
            this.selectionToolBar.Name = "selectionToolBar";
            this.selectionToolBar.RowIndex = 2;
            this.selectionToolBar.ShowCustomizeButton = Janus.Windows.UI.InheritableBoolean.False;
            this.selectionToolBar.Size = new System.Drawing.Size(243, 28);
            this.selectionToolBar.Text = "CommandBar1";
            // 
            // cmInvert2
            // 
            this.cmInvert2.Key = "cmInvert";
            this.cmInvert2.Name = "cmInvert2";
            // 
            // cmClear2
            // 
            this.cmClear2.Key = "cmClear";
            this.cmClear2.Name = "cmClear2";
            // 
            // cmSelectAll3
            // 
            this.cmSelectAll3.Key = "cmSelectAll";
            this.cmSelectAll3.Name = "cmSelectAll3";
            // 
            // Separator16
            // 
            this.Separator16.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator16.Key = "Separator";
            this.Separator16.Name = "Separator16";
            // 
            // cmGadgetList2
            // 
            this.cmGadgetList2.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Text;
            this.cmGadgetList2.Key = "cmGadgetList";
            this.cmGadgetList2.Name = "cmGadgetList2";
            this.cmGadgetList2.Text = "Select by Type";
            // 
            // cmFile
            // 
            this.cmFile.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmNew1,
            this.cmAddExistingProject3,
            this.cmSave1,
            this.cmSaveAs1,
            this.cmTestTouchScreen1,
            this.cmConnectAndRetrieveVariables3,
            this.cmExportToWeb2,
            this.cmClosePanel1,
            this.cmDuplicatePanel1,
            this.cmCloseProject1,
            this.cmProjectProperties6,
            this.cmProjectAlarmsConfiguration2,
            this.cmExportConfigFile1,
            this.cmTouchscreenConfiguration1});
            this.cmFile.Key = "cmFile";
            this.cmFile.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.MergeItems;
            this.cmFile.Name = "cmFile";
            this.cmFile.ShowTextInContainers = Janus.Windows.UI.InheritableBoolean.False;
            this.cmFile.Text = "File";
            // 
            // cmNew1
            // 
            this.cmNew1.Key = "cmNew";
            this.cmNew1.Name = "cmNew1";
            // 
            // cmAddExistingProject3
            // 
            this.cmAddExistingProject3.Key = "cmAddExistingProject";
            this.cmAddExistingProject3.Name = "cmAddExistingProject3";
            // 
            // cmSave1
            // 
            this.cmSave1.Image = ((System.Drawing.Image)(resources.GetObject("cmSave1.Image")));
            this.cmSave1.ImageReplaceableColor = System.Drawing.Color.Transparent;
            this.cmSave1.Key = "cmSave";
            this.cmSave1.Name = "cmSave1";
            // 
            // cmSaveAs1
            // 
            this.cmSaveAs1.Image = ((System.Drawing.Image)(resources.GetObject("cmSaveAs1.Image")));
            this.cmSaveAs1.ImageReplaceableColor = System.Drawing.Color.Transparent;
            this.cmSaveAs1.Key = "cmSaveAs";
            this.cmSaveAs1.Name = "cmSaveAs1";
            // 
            // cmTestTouchScreen1
            // 
            this.cmTestTouchScreen1.Key = "cmTestTouchScreen";
            this.cmTestTouchScreen1.Name = "cmTestTouchScreen1";
            // 
            // cmConnectAndRetrieveVariables3
            // 
            this.cmConnectAndRetrieveVariables3.Key = "cmConnectAndRetrieveVariables";
            this.cmConnectAndRetrieveVariables3.MergeOrder = 21;
            this.cmConnectAndRetrieveVariables3.Name = "cmConnectAndRetrieveVariables3";
            this.cmConnectAndRetrieveVariables3.Text = "Variables Manager...";
            // 
            // cmExportToWeb2
            // 
            this.cmExportToWeb2.Key = "cmExportToWeb";
            this.cmExportToWeb2.MergeOrder = 25;
            this.cmExportToWeb2.Name = "cmExportToWeb2";
            // 
            // cmClosePanel1
            // 
            this.cmClosePanel1.Key = "cmClosePanel";
            this.cmClosePanel1.Name = "cmClosePanel1";
            // 
            // cmDuplicatePanel1
            // 
            this.cmDuplicatePanel1.Key = "cmDuplicatePanel";
            this.cmDuplicatePanel1.MergeOrder = 31;
            this.cmDuplicatePanel1.Name = "cmDuplicatePanel1";
            // 
            // cmCloseProject1
            // 
            this.cmCloseProject1.Key = "cmCloseProject";
            this.cmCloseProject1.MergeOrder = 32;
            this.cmCloseProject1.Name = "cmCloseProject1";
            // 
            // cmProjectProperties6
            // 
            this.cmProjectProperties6.Key = "cmProjectProperties";
            this.cmProjectProperties6.Name = "cmProjectProperties6";
            // 
            // cmProjectAlarmsConfiguration2
            // 
            this.cmProjectAlarmsConfiguration2.Key = "cmProjectAlarmsConfiguration";
            this.cmProjectAlarmsConfiguration2.MergeOrder = 41;
            this.cmProjectAlarmsConfiguration2.Name = "cmProjectAlarmsConfiguration2";
            // 
            // cmExportConfigFile1
            // 
            this.cmExportConfigFile1.Key = "cmExportConfigFile";
            this.cmExportConfigFile1.MergeOrder = 26;
            this.cmExportConfigFile1.Name = "cmExportConfigFile1";
            // 
            // cmTouchscreenConfiguration1
            // 
            this.cmTouchscreenConfiguration1.Key = "cmTouchscreenConfiguration";
            this.cmTouchscreenConfiguration1.MergeOrder = 27;
            this.cmTouchscreenConfiguration1.Name = "cmTouchscreenConfiguration1";
            // 
            // cmNew
            // 
            this.cmNew.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmPanel1});
            this.cmNew.Key = "cmNew";
            this.cmNew.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.MergeItems;
            this.cmNew.Name = "cmNew";
            this.cmNew.Text = "New";
            // 
            // cmPanel1
            // 
            this.cmPanel1.Key = "cmPanel";
            this.cmPanel1.MergeOrder = 3;
            this.cmPanel1.Name = "cmPanel1";
            // 
            // cmPanel
            // 
            this.cmPanel.Icon = ((System.Drawing.Icon)(resources.GetObject("cmPanel.Icon")));
            this.cmPanel.Key = "cmPanel";
            this.cmPanel.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Insert;
            this.cmPanel.Name = "cmPanel";
            this.cmPanel.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.cmPanel.Text = "Panel...";
            // 
            // cmTestTouchScreen
            // 
            this.cmTestTouchScreen.Icon = ((System.Drawing.Icon)(resources.GetObject("cmTestTouchScreen.Icon")));
            this.cmTestTouchScreen.Key = "cmTestTouchScreen";
            this.cmTestTouchScreen.MergeOrder = 20;
            this.cmTestTouchScreen.Name = "cmTestTouchScreen";
            this.cmTestTouchScreen.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
            this.cmTestTouchScreen.Text = "Test TouchScreen...";
            // 
            // cmSave
            // 
            this.cmSave.ControlWidth = 10;
            this.cmSave.Icon = ((System.Drawing.Icon)(resources.GetObject("cmSave.Icon")));
            this.cmSave.Key = "cmSave";
            this.cmSave.MergeOrder = 10;
            this.cmSave.Name = "cmSave";
            this.cmSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.cmSave.Text = "Save";
            // 
            // cmCloseProject
            // 
            this.cmCloseProject.ControlWidth = 30;
            this.cmCloseProject.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCloseProject.Icon")));
            this.cmCloseProject.Key = "cmCloseProject";
            this.cmCloseProject.MergeOrder = 31;
            this.cmCloseProject.Name = "cmCloseProject";
            this.cmCloseProject.Text = "Close Project";
            // 
            // cmEdit
            // 
            this.cmEdit.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmCut1,
            this.cmCopy1,
            this.cmPaste1,
            this.cmDelete1,
            this.Separator1,
            this.cmRenameVariables1});
            this.cmEdit.Key = "cmEdit";
            this.cmEdit.MergeOrder = 10;
            this.cmEdit.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmEdit.Name = "cmEdit";
            this.cmEdit.Text = "Edit";
            // 
            // cmCut1
            // 
            this.cmCut1.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCut1.Icon")));
            this.cmCut1.Key = "cmCut";
            this.cmCut1.Name = "cmCut1";
            this.cmCut1.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            // 
            // cmCopy1
            // 
            this.cmCopy1.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCopy1.Icon")));
            this.cmCopy1.Key = "cmCopy";
            this.cmCopy1.Name = "cmCopy1";
            this.cmCopy1.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            // 
            // cmPaste1
            // 
            this.cmPaste1.Icon = ((System.Drawing.Icon)(resources.GetObject("cmPaste1.Icon")));
            this.cmPaste1.Key = "cmPaste";
            this.cmPaste1.Name = "cmPaste1";
            this.cmPaste1.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            // 
            // cmDelete1
            // 
            this.cmDelete1.Key = "cmDelete";
            this.cmDelete1.Name = "cmDelete1";
            this.cmDelete1.Shortcut = System.Windows.Forms.Shortcut.Del;
            // 
            // Separator1
            // 
            this.Separator1.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator1.Key = "Separator";
            this.Separator1.Name = "Separator1";
            // 
            // cmRenameVariables1
            // 
            this.cmRenameVariables1.Key = "cmRenameVariables";
            this.cmRenameVariables1.Name = "cmRenameVariables1";
            // 
            // cmCopy
            // 
            this.cmCopy.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCopy.Icon")));
            this.cmCopy.Key = "cmCopy";
            this.cmCopy.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmCopy.Name = "cmCopy";
            this.cmCopy.Text = "Copy";
            // 
            // cmPaste
            // 
            this.cmPaste.Icon = ((System.Drawing.Icon)(resources.GetObject("cmPaste.Icon")));
            this.cmPaste.Key = "cmPaste";
            this.cmPaste.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmPaste.Name = "cmPaste";
            this.cmPaste.Text = "Paste";
            // 
            // cmCut
            // 
            this.cmCut.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCut.Icon")));
            this.cmCut.Key = "cmCut";
            this.cmCut.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmCut.Name = "cmCut";
            this.cmCut.Text = "Cut";
            // 
            // cmSelectAll
            // 
            this.cmSelectAll.Key = "cmSelectAll";
            this.cmSelectAll.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmSelectAll.Name = "cmSelectAll";
            this.cmSelectAll.Text = "SelectAll";
            // 
            // cmDelete
            // 
            this.cmDelete.Icon = ((System.Drawing.Icon)(resources.GetObject("cmDelete.Icon")));
            this.cmDelete.Key = "cmDelete";
            this.cmDelete.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.cmDelete.Name = "cmDelete";
            this.cmDelete.Text = "Delete";
            // 
            // lbAlign
            // 
            this.lbAlign.CommandType = Janus.Windows.UI.CommandBars.CommandType.Label;
            this.lbAlign.Key = "cmAlign";
            this.lbAlign.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.lbAlign.Name = "lbAlign";
            this.lbAlign.Text = "Align";
            // 
            // cmLefts
            // 
            this.cmLefts.Icon = ((System.Drawing.Icon)(resources.GetObject("cmLefts.Icon")));
            this.cmLefts.ImageReplaceableColor = System.Drawing.Color.White;
            this.cmLefts.Key = "cmLefts";
            this.cmLefts.Name = "cmLefts";
            this.cmLefts.Text = "Lefts";
            // 
            // cmCenters
            // 
            this.cmCenters.Icon = ((System.Drawing.Icon)(resources.GetObject("cmCenters.Icon")));
            this.cmCenters.Key = "cmCenters";
            this.cmCenters.Name = "cmCenters";
            this.cmCenters.Text = "Centers";
            // 
            // cmRights
            // 
            this.cmRights.Icon = ((System.Drawing.Icon)(resources.GetObject("cmRights.Icon")));
            this.cmRights.Key = "cmRights";
            this.cmRights.Name = "cmRights";
            this.cmRights.Text = "Rights";
            // 
            // cmTops
            // 
            this.cmTops.Icon = ((System.Drawing.Icon)(resources.GetObject("cmTops.Icon")));
            this.cmTops.Key = "cmTops";
            this.cmTops.Name = "cmTops";
            this.cmTops.Text = "Tops";
            // 
            // cmMiddles
            // 
            this.cmMiddles.Icon = ((System.Drawing.Icon)(resources.GetObject("cmMiddles.Icon")));
            this.cmMiddles.Key = "cmMiddles";
            this.cmMiddles.Name = "cmMiddles";
            this.cmMiddles.Text = "Middles";
            // 
            // cmBottoms
            // 
            this.cmBottoms.Icon = ((System.Drawing.Icon)(resources.GetObject("cmBottoms.Icon")));
            this.cmBottoms.Key = "cmBottoms";
            this.cmBottoms.Name = "cmBottoms";
            this.cmBottoms.Text = "Bottoms";
            // 
            // lbMakeSameSize
            // 
            this.lbMakeSameSize.CommandType = Janus.Windows.UI.CommandBars.CommandType.Label;
            this.lbMakeSameSize.Key = "cmMakeSameSize";
            this.lbMakeSameSize.MergeOrder = 1;
            this.lbMakeSameSize.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.lbMakeSameSize.Name = "lbMakeSameSize";
            this.lbMakeSameSize.Text = "Make Same Size";
            // 
            // cmWidth
            // 
            this.cmWidth.Icon = ((System.Drawing.Icon)(resources.GetObject("cmWidth.Icon")));
            this.cmWidth.Key = "cmWidth";
            this.cmWidth.Name = "cmWidth";
            this.cmWidth.Text = "Width";
            // 
            // cmHeight
            // 
            this.cmHeight.Icon = ((System.Drawing.Icon)(resources.GetObject("cmHeight.Icon")));
            this.cmHeight.Key = "cmHeight";
            this.cmHeight.Name = "cmHeight";
            this.cmHeight.Text = "Height";
            // 
            // cmBooth
            // 
            this.cmBooth.Icon = ((System.Drawing.Icon)(resources.GetObject("cmBooth.Icon")));
            this.cmBooth.Key = "cmBooth";
            this.cmBooth.Name = "cmBooth";
            this.cmBooth.Text = "Booth";
            // 
            // lbHorizontalSpacing
            // 
            this.lbHorizontalSpacing.CommandType = Janus.Windows.UI.CommandBars.CommandType.Label;
            this.lbHorizontalSpacing.Key = "cmHorizontalSpacing";
            this.lbHorizontalSpacing.MergeOrder = 2;
            this.lbHorizontalSpacing.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.lbHorizontalSpacing.Name = "lbHorizontalSpacing";
            this.lbHorizontalSpacing.Text = "Horizontal Spacing";
            // 
            // cmHSMakeEqual
            // 
            this.cmHSMakeEqual.Icon = ((System.Drawing.Icon)(resources.GetObject("cmHSMakeEqual.Icon")));
            this.cmHSMakeEqual.Key = "cmHSMakeEqual";
            this.cmHSMakeEqual.Name = "cmHSMakeEqual";
            this.cmHSMakeEqual.Text = "MakeEqual";
            this.cmHSMakeEqual.ToolTipText = "Make Horizontal Spacing Equal";
            // 
            // cmHSIncrease
            // 
            this.cmHSIncrease.Icon = ((System.Drawing.Icon)(resources.GetObject("cmHSIncrease.Icon")));
            this.cmHSIncrease.Key = "cmHSIncrease";
            this.cmHSIncrease.Name = "cmHSIncrease";
            this.cmHSIncrease.Text = "Increase";
            // 
            // cmHSDecrease
            // 
            this.cmHSDecrease.Icon = ((System.Drawing.Icon)(resources.GetObject("cmHSDecrease.Icon")));
            this.cmHSDecrease.Key = "cmHSDecrease";
            this.cmHSDecrease.Name = "cmHSDecrease";
            this.cmHSDecrease.Text = "Decrease";
            // 
            // lbVerticalSpacing
            // 
            this.lbVerticalSpacing.CommandType = Janus.Windows.UI.CommandBars.CommandType.Label;
            this.lbVerticalSpacing.Key = "cmVerticalSpacing";
            this.lbVerticalSpacing.MergeOrder = 3;
            this.lbVerticalSpacing.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.lbVerticalSpacing.Name = "lbVerticalSpacing";
            this.lbVerticalSpacing.Text = "VerticalSpacing";
            // 
            // cmVSMakeEqual
            // 
            this.cmVSMakeEqual.Icon = ((System.Drawing.Icon)(resources.GetObject("cmVSMakeEqual.Icon")));
            this.cmVSMakeEqual.Key = "cmVSMakeEqual";
            this.cmVSMakeEqual.Name = "cmVSMakeEqual";
            this.cmVSMakeEqual.Text = "MakeEqual";
            // 
            // cmVSIncrease
            // 
            this.cmVSIncrease.Icon = ((System.Drawing.Icon)(resources.GetObject("cmVSIncrease.Icon")));
            this.cmVSIncrease.Key = "cmVSIncrease";
            this.cmVSIncrease.Name = "cmVSIncrease";
            this.cmVSIncrease.Text = "Increase";
            // 
            // cmVSDecrease
            // 
            this.cmVSDecrease.Icon = ((System.Drawing.Icon)(resources.GetObject("cmVSDecrease.Icon")));
            this.cmVSDecrease.Key = "cmVSDecrease";
            this.cmVSDecrease.Name = "cmVSDecrease";
            this.cmVSDecrease.Text = "Decrease";
            // 
            // cmFormat
            // 
            this.cmFormat.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmAlign1,
            this.Separator2,
            this.cmLefts1,
            this.cmCenters1,
            this.cmRights1,
            this.Separator6,
            this.cmTops1,
            this.cmMiddles1,
            this.cmBottoms1,
            this.Separator7,
            this.cmMakeSameSize1,
            this.Separator8,
            this.cmWidth1,
            this.cmHeight1,
            this.cmBooth1,
            this.Separator9,
            this.cmHorizontalSpacing6,
            this.Separator10,
            this.cmHSMakeEqual1,
            this.cmHSIncrease1,
            this.cmHSDecrease1,
            this.cmHSremove3,
            this.Separator11,
            this.cmVerticalSpacing7,
            this.Separator12,
            this.cmVSMakeEqual1,
            this.cmVSIncrease1,
            this.cmVSDecrease1,
            this.cmVSremove3});
            this.cmFormat.Key = "cmFormat";
            this.cmFormat.MergeOrder = 20;
            this.cmFormat.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.MergeItems;
            this.cmFormat.Name = "cmFormat";
            this.cmFormat.Text = "Format";
            // 
            // cmAlign1
            // 
            this.cmAlign1.Key = "cmAlign";
            this.cmAlign1.Name = "cmAlign1";
            // 
            // Separator2
            // 
            this.Separator2.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator2.Key = "Separator";
            this.Separator2.Name = "Separator2";
            // 
            // cmLefts1
            // 
            this.cmLefts1.Key = "cmLefts";
            this.cmLefts1.Name = "cmLefts1";
            // 
            // cmCenters1
            // 
            this.cmCenters1.Key = "cmCenters";
            this.cmCenters1.Name = "cmCenters1";
            // 
            // cmRights1
            // 
            this.cmRights1.Key = "cmRights";
            this.cmRights1.Name = "cmRights1";
            // 
            // Separator6
            // 
            this.Separator6.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator6.Key = "Separator";
            this.Separator6.Name = "Separator6";
            // 
            // cmTops1
            // 
            this.cmTops1.Key = "cmTops";
            this.cmTops1.Name = "cmTops1";
            // 
            // cmMiddles1
            // 
            this.cmMiddles1.Key = "cmMiddles";
            this.cmMiddles1.Name = "cmMiddles1";
            // 
            // cmBottoms1
            // 
            this.cmBottoms1.Key = "cmBottoms";
            this.cmBottoms1.Name = "cmBottoms1";
            // 
            // Separator7
            // 
            this.Separator7.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator7.Key = "Separator";
            this.Separator7.Name = "Separator7";
            // 
            // cmMakeSameSize1
            // 
            this.cmMakeSameSize1.Key = "cmMakeSameSize";
            this.cmMakeSameSize1.Name = "cmMakeSameSize1";
            // 
            // Separator8
            // 
            this.Separator8.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator8.Key = "Separator";
            this.Separator8.Name = "Separator8";
            // 
            // cmWidth1
            // 
            this.cmWidth1.Key = "cmWidth";
            this.cmWidth1.Name = "cmWidth1";
            // 
            // cmHeight1
            // 
            this.cmHeight1.Key = "cmHeight";
            this.cmHeight1.Name = "cmHeight1";
            // 
            // cmBooth1
            // 
            this.cmBooth1.Key = "cmBooth";
            this.cmBooth1.Name = "cmBooth1";
            // 
            // Separator9
            // 
            this.Separator9.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator9.Key = "Separator";
            this.Separator9.Name = "Separator9";
            // 
            // cmHorizontalSpacing6
            // 
            this.cmHorizontalSpacing6.Key = "cmHorizontalSpacing";
            this.cmHorizontalSpacing6.Name = "cmHorizontalSpacing6";
            // 
            // Separator10
            // 
            this.Separator10.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator10.Key = "Separator";
            this.Separator10.Name = "Separator10";
            // 
            // cmHSMakeEqual1
            // 
            this.cmHSMakeEqual1.Key = "cmHSMakeEqual";
            this.cmHSMakeEqual1.Name = "cmHSMakeEqual1";
            // 
            // cmHSIncrease1
            // 
            this.cmHSIncrease1.Key = "cmHSIncrease";
            this.cmHSIncrease1.Name = "cmHSIncrease1";
            // 
            // cmHSDecrease1
            // 
            this.cmHSDecrease1.Key = "cmHSDecrease";
            this.cmHSDecrease1.Name = "cmHSDecrease1";
            // 
            // cmHSremove3
            // 
            this.cmHSremove3.Key = "cmHSRemove";
            this.cmHSremove3.Name = "cmHSremove3";
            // 
            // Separator11
            // 
            this.Separator11.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator11.Key = "Separator";
            this.Separator11.Name = "Separator11";
            // 
            // cmVerticalSpacing7
            // 
            this.cmVerticalSpacing7.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing7.Name = "cmVerticalSpacing7";
            // 
            // Separator12
            // 
            this.Separator12.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator12.Key = "Separator";
            this.Separator12.Name = "Separator12";
            // 
            // cmVSMakeEqual1
            // 
            this.cmVSMakeEqual1.Key = "cmVSMakeEqual";
            this.cmVSMakeEqual1.Name = "cmVSMakeEqual1";
            // 
            // cmVSIncrease1
            // 
            this.cmVSIncrease1.Key = "cmVSIncrease";
            this.cmVSIncrease1.Name = "cmVSIncrease1";
            // 
            // cmVSDecrease1
            // 
            this.cmVSDecrease1.Key = "cmVSDecrease";
            this.cmVSDecrease1.Name = "cmVSDecrease1";
            // 
            // cmVSremove3
            // 
            this.cmVSremove3.Key = "cmVSRemove";
            this.cmVSremove3.Name = "cmVSremove3";
            // 
            // cmZoomIn
            // 
            this.cmZoomIn.Key = "cmZoomIn";
            this.cmZoomIn.Name = "cmZoomIn";
            this.cmZoomIn.Text = "Zoom In";
            // 
            // cmZoomOut
            // 
            this.cmZoomOut.Key = "cmZoomOut";
            this.cmZoomOut.Name = "cmZoomOut";
            this.cmZoomOut.Text = "Zoom Out";
            // 
            // cmClosePanel
            // 
            this.cmClosePanel.Icon = ((System.Drawing.Icon)(resources.GetObject("cmClosePanel.Icon")));
            this.cmClosePanel.Key = "cmClosePanel";
            this.cmClosePanel.MergeOrder = 30;
            this.cmClosePanel.Name = "cmClosePanel";
            this.cmClosePanel.Text = "Remove Panel";
            // 
            // cmProjectProperties
            // 
            this.cmProjectProperties.Key = "cmProjectProperties";
            this.cmProjectProperties.MergeOrder = 40;
            this.cmProjectProperties.Name = "cmProjectProperties";
            this.cmProjectProperties.Text = "Project Properties";
            // 
            // cmAddExistingProject
            // 
            this.cmAddExistingProject.Key = "cmAddExistingProject";
            this.cmAddExistingProject.MergeOrder = 2;
            this.cmAddExistingProject.Name = "cmAddExistingProject";
            this.cmAddExistingProject.Text = "Add Existing Project...";
            // 
            // cmExportToWeb
            // 
            this.cmExportToWeb.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmExportToWeb6,
            this.cmExportToMiniWeb3});
            this.cmExportToWeb.Icon = ((System.Drawing.Icon)(resources.GetObject("cmExportToWeb.Icon")));
            this.cmExportToWeb.Key = "cmExport";
            this.cmExportToWeb.Name = "cmExportToWeb";
            this.cmExportToWeb.Text = "Export to Web...";
            // 
            // cmExportToWeb6
            // 
            this.cmExportToWeb6.Key = "cmExportToWeb";
            this.cmExportToWeb6.Name = "cmExportToWeb6";
            // 
            // cmExportToMiniWeb3
            // 
            this.cmExportToMiniWeb3.Key = "cmExportToMiniWeb";
            this.cmExportToMiniWeb3.Name = "cmExportToMiniWeb3";
            // 
            // cmHSremove
            // 
            this.cmHSremove.Icon = ((System.Drawing.Icon)(resources.GetObject("cmHSremove.Icon")));
            this.cmHSremove.Key = "cmHSRemove";
            this.cmHSremove.Name = "cmHSremove";
            this.cmHSremove.Text = "Remove";
            this.cmHSremove.ToolTipText = "Remove Horizontal Spacing";
            // 
            // cmVSremove
            // 
            this.cmVSremove.Icon = ((System.Drawing.Icon)(resources.GetObject("cmVSremove.Icon")));
            this.cmVSremove.Key = "cmVSRemove";
            this.cmVSremove.Name = "cmVSremove";
            this.cmVSremove.Text = "Remove";
            this.cmVSremove.ToolTipText = "Remove Vertical Spacing";
            // 
            // cmSelection
            // 
            this.cmSelection.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmInvert1,
            this.cmClear1,
            this.Separator13,
            this.cmGadgetList1,
            this.cmSelectAll2});
            this.cmSelection.Key = "cmSelection";
            this.cmSelection.Name = "cmSelection";
            this.cmSelection.Text = "Selection";
            // 
            // cmInvert1
            // 
            this.cmInvert1.Key = "cmInvert";
            this.cmInvert1.Name = "cmInvert1";
            // 
            // cmClear1
            // 
            this.cmClear1.Key = "cmClear";
            this.cmClear1.Name = "cmClear1";
            // 
            // Separator13
            // 
            this.Separator13.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator13.Key = "Separator";
            this.Separator13.Name = "Separator13";
            // 
            // cmGadgetList1
            // 
            this.cmGadgetList1.Key = "cmGadgetList";
            this.cmGadgetList1.Name = "cmGadgetList1";
            this.cmGadgetList1.Text = "Select All by Type";
            // 
            // cmSelectAll2
            // 
            this.cmSelectAll2.Key = "cmSelectAll";
            this.cmSelectAll2.Name = "cmSelectAll2";
            // 
            // cmInvert
            // 
            this.cmInvert.Key = "cmInvert";
            this.cmInvert.Name = "cmInvert";
            this.cmInvert.Text = "Invert";
            // 
            // cmClear
            // 
            this.cmClear.Key = "cmClear";
            this.cmClear.Name = "cmClear";
            this.cmClear.Text = "Clear";
            // 
            // cmGadgetList
            // 
            this.cmGadgetList.CommandType = Janus.Windows.UI.CommandBars.CommandType.Container;
            this.cmGadgetList.IsEditableControl = Janus.Windows.UI.InheritableBoolean.True;
            this.cmGadgetList.Key = "cmGadgetList";
            this.cmGadgetList.Name = "cmGadgetList";
            this.cmGadgetList.Text = "Gadgets List";
            // 
            // cmShowLayers
            // 
            this.cmShowLayers.CommandType = Janus.Windows.UI.CommandBars.CommandType.Check;
            this.cmShowLayers.Key = "cmShowLayers";
            this.cmShowLayers.Name = "cmShowLayers";
            this.cmShowLayers.Text = "Show Layers";
            // 
            // cmView
            // 
            this.cmView.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmZoomIn2,
            this.cmZoomOut2,
            this.cmZoom3,
            this.Separator15,
            this.cmFitToWidth3,
            this.cmFitToHeight3,
            this.Separator19,
            this.cmShowLayers2});
            this.cmView.Key = "cmView";
            this.cmView.Name = "cmView";
            this.cmView.Text = "View";
            // 
            // cmZoomIn2
            // 
            this.cmZoomIn2.Enabled = Janus.Windows.UI.InheritableBoolean.False;
            this.cmZoomIn2.Key = "cmZoomIn";
            this.cmZoomIn2.Name = "cmZoomIn2";
            // 
            // cmZoomOut2
            // 
            this.cmZoomOut2.Enabled = Janus.Windows.UI.InheritableBoolean.False;
            this.cmZoomOut2.Key = "cmZoomOut";
            this.cmZoomOut2.Name = "cmZoomOut2";
            // 
            // cmZoom3
            // 
            this.cmZoom3.Key = "cmZoom";
            this.cmZoom3.Name = "cmZoom3";
            // 
            // Separator15
            // 
            this.Separator15.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator15.Key = "Separator";
            this.Separator15.Name = "Separator15";
            // 
            // cmFitToWidth3
            // 
            this.cmFitToWidth3.Key = "cmFitToWidth";
            this.cmFitToWidth3.Name = "cmFitToWidth3";
            // 
            // cmFitToHeight3
            // 
            this.cmFitToHeight3.Key = "cmFitToHeight";
            this.cmFitToHeight3.Name = "cmFitToHeight3";
            // 
            // Separator19
            // 
            this.Separator19.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator19.Key = "Separator";
            this.Separator19.Name = "Separator19";
            // 
            // cmShowLayers2
            // 
            this.cmShowLayers2.Key = "cmShowLayers";
            this.cmShowLayers2.Name = "cmShowLayers2";
            // 
            // cmAlarmsConfiguration
            // 
            this.cmAlarmsConfiguration.Key = "cmProjectAlarmsConfiguration";
            this.cmAlarmsConfiguration.Name = "cmAlarmsConfiguration";
            this.cmAlarmsConfiguration.Text = "Project Alarms Configuration";
            // 
            // cmConnectAndRetrieveVariables
            // 
            this.cmConnectAndRetrieveVariables.Key = "cmConnectAndRetrieveVariables";
            this.cmConnectAndRetrieveVariables.Name = "cmConnectAndRetrieveVariables";
            this.cmConnectAndRetrieveVariables.Text = "Connect And Retrieve Variables";
            // 
            // cmExportToWeb3
            // 
            this.cmExportToWeb3.Key = "cmExportToWeb";
            this.cmExportToWeb3.Name = "cmExportToWeb3";
            this.cmExportToWeb3.Text = "Export To WebPanel...";
            // 
            // cmExportToMiniWeb
            // 
            this.cmExportToMiniWeb.Key = "cmExportToMiniWeb";
            this.cmExportToMiniWeb.Name = "cmExportToMiniWeb";
            this.cmExportToMiniWeb.Text = "Export To WebPanel (MiniPLC)...";
            // 
            // cmDuplicatePanel
            // 
            this.cmDuplicatePanel.Key = "cmDuplicatePanel";
            this.cmDuplicatePanel.Name = "cmDuplicatePanel";
            this.cmDuplicatePanel.Text = "Duplicate Panel";
            // 
            // cmRenameVariables
            // 
            this.cmRenameVariables.Key = "cmRenameVariables";
            this.cmRenameVariables.Name = "cmRenameVariables";
            this.cmRenameVariables.Shortcut = System.Windows.Forms.Shortcut.CtrlH;
            this.cmRenameVariables.Text = "Rename Variables";
            // 
            // cmSaveAs
            // 
            this.cmSaveAs.Key = "cmSaveAs";
            this.cmSaveAs.MergeOrder = 11;
            this.cmSaveAs.Name = "cmSaveAs";
            this.cmSaveAs.Text = "Save As...";
            // 
            // cmZoom
            // 
            this.cmZoom.CommandType = Janus.Windows.UI.CommandBars.CommandType.Container;
            this.cmZoom.IsEditableControl = Janus.Windows.UI.InheritableBoolean.True;
            this.cmZoom.Key = "cmZoom";
            this.cmZoom.Name = "cmZoom";
            this.cmZoom.Text = "Zoom";
            // 
            // cmFitToWidth
            // 
            this.cmFitToWidth.Key = "cmFitToWidth";
            this.cmFitToWidth.Name = "cmFitToWidth";
            this.cmFitToWidth.Text = "Fit to Width";
            // 
            // cmFitToHeight
            // 
            this.cmFitToHeight.Key = "cmFitToHeight";
            this.cmFitToHeight.Name = "cmFitToHeight";
            this.cmFitToHeight.Text = "Fit to Height";
            // 
            // cmExportConfigFile
            // 
            this.cmExportConfigFile.Key = "cmExportConfigFile";
            this.cmExportConfigFile.Name = "cmExportConfigFile";
            this.cmExportConfigFile.Text = "Export touchscreen config file...";
            // 
            // cmTouchscreenConfiguration
            // 
            this.cmTouchscreenConfiguration.Key = "cmTouchscreenConfiguration";
            this.cmTouchscreenConfiguration.Name = "cmTouchscreenConfiguration";
            this.cmTouchscreenConfiguration.Text = "Touchscreen configuration...";
            // 
            // LeftRebar1
            // 
            this.LeftRebar1.CommandManager = this.uiCommandManager1;
            this.LeftRebar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.LeftRebar1.Location = new System.Drawing.Point(0, 0);
            this.LeftRebar1.Name = "LeftRebar1";
            this.LeftRebar1.Size = new System.Drawing.Size(0, 0);
            // 
            // RightRebar1
            // 
            this.RightRebar1.CommandManager = this.uiCommandManager1;
            this.RightRebar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.RightRebar1.Location = new System.Drawing.Point(0, 0);
            this.RightRebar1.Name = "RightRebar1";
            this.RightRebar1.Size = new System.Drawing.Size(0, 0);
            // 
            // TopRebar1
            // 
            this.TopRebar1.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.mainMenu,
            this.openSaveToolBar,
            this.viewToolBar,
            this.alignToolBar,
            this.selectionToolBar,
            this.copyPasteToolBar,
            this.hSToolBar,
            this.vSToolBar,
            this.sizeToolBar});
            this.TopRebar1.CommandManager = this.uiCommandManager1;
            this.TopRebar1.Controls.Add(this.mainMenu);
            this.TopRebar1.Controls.Add(this.openSaveToolBar);
            this.TopRebar1.Controls.Add(this.viewToolBar);
            this.TopRebar1.Controls.Add(this.alignToolBar);
            this.TopRebar1.Controls.Add(this.selectionToolBar);
            this.TopRebar1.Controls.Add(this.copyPasteToolBar);
            this.TopRebar1.Controls.Add(this.hSToolBar);
            this.TopRebar1.Controls.Add(this.vSToolBar);
            this.TopRebar1.Controls.Add(this.sizeToolBar);
            this.TopRebar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopRebar1.Location = new System.Drawing.Point(0, 0);
            this.TopRebar1.Name = "TopRebar1";
            this.TopRebar1.Size = new System.Drawing.Size(1028, 82);
            // 
            // cmHorizontalSpacing1
            // 
            this.cmHorizontalSpacing1.Key = "cmHorizontalSpacing";
            this.cmHorizontalSpacing1.Name = "cmHorizontalSpacing1";
            // 
            // cmVerticalSpacing1
            // 
            this.cmVerticalSpacing1.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing1.Name = "cmVerticalSpacing1";
            // 
            // Separator3
            // 
            this.Separator3.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator3.Key = "Separator";
            this.Separator3.Name = "Separator3";
            // 
            // Separator4
            // 
            this.Separator4.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator4.Key = "Separator";
            this.Separator4.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Add;
            this.Separator4.Name = "Separator4";
            // 
            // cmHorizontalSpacing2
            // 
            this.cmHorizontalSpacing2.Key = "cmHorizontalSpacing";
            this.cmHorizontalSpacing2.Name = "cmHorizontalSpacing2";
            // 
            // cmVerticalSpacing2
            // 
            this.cmVerticalSpacing2.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing2.Name = "cmVerticalSpacing2";
            // 
            // cmHorizontalSpacing3
            // 
            this.cmHorizontalSpacing3.Key = "cmHorizontalSpacing";
            this.cmHorizontalSpacing3.Name = "cmHorizontalSpacing3";
            // 
            // cmVerticalSpacing3
            // 
            this.cmVerticalSpacing3.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing3.Name = "cmVerticalSpacing3";
            // 
            // cmHorizontalSpacing4
            // 
            this.cmHorizontalSpacing4.Key = "cmHorizontalSpacing";
            this.cmHorizontalSpacing4.Name = "cmHorizontalSpacing4";
            // 
            // cmVerticalSpacing4
            // 
            this.cmVerticalSpacing4.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing4.Name = "cmVerticalSpacing4";
            // 
            // cmVerticalSpacing5
            // 
            this.cmVerticalSpacing5.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing5.Name = "cmVerticalSpacing5";
            // 
            // cmHorizontalSpacing5
            // 
            this.cmHorizontalSpacing5.Key = "cmHorizontalSpacing";
            this.cmHorizontalSpacing5.Name = "cmHorizontalSpacing5";
            // 
            // cmVerticalSpacing6
            // 
            this.cmVerticalSpacing6.Key = "cmVerticalSpacing";
            this.cmVerticalSpacing6.Name = "cmVerticalSpacing6";
            // 
            // cmHSIncrease2
            // 
            this.cmHSIncrease2.Key = "cmHSIncrease";
            this.cmHSIncrease2.Name = "cmHSIncrease2";
            // 
            // cmHSDecrease2
            // 
            this.cmHSDecrease2.Key = "cmHSDecrease";
            this.cmHSDecrease2.Name = "cmHSDecrease2";
            // 
            // cmCenters2
            // 
            this.cmCenters2.Key = "cmCenters";
            this.cmCenters2.Name = "cmCenters2";
            // 
            // cmProjectProperties1
            // 
            this.cmProjectProperties1.Key = "cmProjectProperties";
            this.cmProjectProperties1.Name = "cmProjectProperties1";
            // 
            // cmProjectProperties2
            // 
            this.cmProjectProperties2.Key = "cmProjectProperties";
            this.cmProjectProperties2.Name = "cmProjectProperties2";
            // 
            // cmProjectProperties3
            // 
            this.cmProjectProperties3.Key = "cmProjectProperties";
            this.cmProjectProperties3.Name = "cmProjectProperties3";
            // 
            // cmProjectProperties4
            // 
            this.cmProjectProperties4.Key = "cmProjectProperties";
            this.cmProjectProperties4.Name = "cmProjectProperties4";
            // 
            // cmProjectProperties5
            // 
            this.cmProjectProperties5.Key = "cmProjectProperties";
            this.cmProjectProperties5.Name = "cmProjectProperties5";
            // 
            // openFileDialog2
            // 
            this.openFileDialog2.FileName = "openFileDialog2";
            this.openFileDialog2.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog2_FileOk_1);
            // 
            // cmAddExistingProject1
            // 
            this.cmAddExistingProject1.Key = "cmAddExistingProject";
            this.cmAddExistingProject1.Name = "cmAddExistingProject1";
            // 
            // cmAddExistingProject2
            // 
            this.cmAddExistingProject2.Key = "cmAddExistingProject";
            this.cmAddExistingProject2.Name = "cmAddExistingProject2";
            // 
            // cmExportToWeb1
            // 
            this.cmExportToWeb1.Key = "cmExportToWeb";
            this.cmExportToWeb1.MergeOrder = 25;
            this.cmExportToWeb1.Name = "cmExportToWeb1";
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.Recent;
            // 
            // cmHSremove2
            // 
            this.cmHSremove2.Key = "cmHSremove";
            this.cmHSremove2.Name = "cmHSremove2";
            // 
            // cmVSremove2
            // 
            this.cmVSremove2.Key = "cmVSremove";
            this.cmVSremove2.Name = "cmVSremove2";
            // 
            // cmProjectAlarmsConfiguration1
            // 
            this.cmProjectAlarmsConfiguration1.Key = "cmProjectAlarmsConfiguration";
            this.cmProjectAlarmsConfiguration1.MergeOrder = 41;
            this.cmProjectAlarmsConfiguration1.Name = "cmProjectAlarmsConfiguration1";
            // 
            // cmConnectAndRetrieveVariables1
            // 
            this.cmConnectAndRetrieveVariables1.Key = "cmConnectAndRetrieveVariables";
            this.cmConnectAndRetrieveVariables1.MergeOrder = 21;
            this.cmConnectAndRetrieveVariables1.Name = "cmConnectAndRetrieveVariables1";
            // 
            // cmConnectAndRetrieveVariables2
            // 
            this.cmConnectAndRetrieveVariables2.Key = "cmConnectAndRetrieveVariables";
            this.cmConnectAndRetrieveVariables2.MergeOrder = 21;
            this.cmConnectAndRetrieveVariables2.Name = "cmConnectAndRetrieveVariables2";
            // 
            // cmExportToWeb4
            // 
            this.cmExportToWeb4.Key = "cmExportToWeb";
            this.cmExportToWeb4.Name = "cmExportToWeb4";
            // 
            // cmExportToMiniWeb1
            // 
            this.cmExportToMiniWeb1.Key = "cmExportToMiniWeb";
            this.cmExportToMiniWeb1.Name = "cmExportToMiniWeb1";
            // 
            // cmExportToWeb5
            // 
            this.cmExportToWeb5.Key = "cmExportToWeb";
            this.cmExportToWeb5.Name = "cmExportToWeb5";
            // 
            // cmExportToMiniWeb2
            // 
            this.cmExportToMiniWeb2.Key = "cmExportToMiniWeb";
            this.cmExportToMiniWeb2.Name = "cmExportToMiniWeb2";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "touch";
            this.saveFileDialog1.Filter = "Touchscreen files (*.touch)|*.touch|All files (*.*)|*.*";
            // 
            // cmZoom1
            // 
            this.cmZoom1.Key = "cmZoom";
            this.cmZoom1.Name = "cmZoom1";
            // 
            // cmFitToWidth1
            // 
            this.cmFitToWidth1.Key = "cmFitToWidth";
            this.cmFitToWidth1.Name = "cmFitToWidth1";
            // 
            // cmFitToHeight1
            // 
            this.cmFitToHeight1.Key = "cmFitToHeight";
            this.cmFitToHeight1.Name = "cmFitToHeight1";
            // 
            // Separator17
            // 
            this.Separator17.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator17.Key = "Separator";
            this.Separator17.Name = "Separator17";
            // 
            // ProjectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1028, 722);
            this.Controls.Add(this.uiTabSchemas);
            this.Controls.Add(this.uiGadgetsPanel);
            this.Controls.Add(this.uiPanelGroup1);
            this.Controls.Add(this.TopRebar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "ProjectForm";
            this.ShowInTaskbar = false;
            this.Text = "Project";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelGroup1)).EndInit();
            this.uiPanelGroup1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelGroup2)).EndInit();
            this.uiPanelGroup2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiPropertiesPanlel)).EndInit();
            this.uiPropertiesPanlel.ResumeLayout(false);
            this.uiPropertiesPanlelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiPanelSchemProps)).EndInit();
            this.uiPanelSchemProps.ResumeLayout(false);
            this.uiPanelSchemPropsContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiValueCollectionProps)).EndInit();
            this.uiValueCollectionProps.ResumeLayout(false);
            this.uiValueCollectionPropsContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiGadgetsPanel)).EndInit();
            this.uiGadgetsPanel.ResumeLayout(false);
            this.uiGadgetsPanelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiTabSchemas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiCommandManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.openSaveToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.alignToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sizeToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hSToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vSToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.copyPasteToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectionToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).EndInit();
            this.TopRebar1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
