using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Janus.Windows.UI.Dock;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.DialogsForms;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.MDIForms
{
	/// <summary>
	/// The project's variables with their current values (refreshed every second); a double click
	/// edits a value. Also the IDE's one place to set a value (locally and on a connected device)
	/// and to show the history of variables in a docked graph panel.
	/// </summary>
	public class VariablesEditor : Form, IAlvoTixMDIForm
	{
		private IIDEAutomation m_ide_automation;
		private PLCProject m_project;
		private ListView lvVariables;
		private Timer timerRefresh;
		private static List<UIPanel> m_history_panels = new List<UIPanel>();

		public VariablesEditor(IIDEAutomation ide_automation, PLCProject project)
		{
			m_ide_automation = ide_automation;
			m_project = project;
			Text = "Variables - " + project.Name;
			lvVariables = new ListView();
			lvVariables.Dock = DockStyle.Fill;
			lvVariables.View = View.Details;
			lvVariables.FullRowSelect = true;
			lvVariables.Columns.Add("Name", 200);
			lvVariables.Columns.Add("Value", 100);
			lvVariables.Columns.Add("Unit", 60);
			lvVariables.Columns.Add("Origin", 100);
			lvVariables.DoubleClick += new EventHandler(lvVariables_DoubleClick);
			Controls.Add(lvVariables);
			timerRefresh = new Timer();
			timerRefresh.Interval = 1000;
			timerRefresh.Tick += delegate { RefreshValues(); };
			FillVariables();
			timerRefresh.Start();
			FormClosed += delegate { timerRefresh.Stop(); };
		}

		public PLCProject Project { get { return m_project; } }
		public NodeType EditorType { get { return NodeType.Variables; } }

		public void SaveWindowSpecificToXML(System.Xml.XmlWriter writer)
		{
		}

		public void LoadWindowSpecificFromXML(System.Xml.XmlNode node)
		{
		}

		private void FillVariables()
		{
			lvVariables.BeginUpdate();
			lvVariables.Items.Clear();
			foreach (DictionaryEntry entry in m_project.Evaluation.Variables)
			{
				VariableItem item = entry.Value as VariableItem;
				if (item == null || item.EngineVariable == null)
					continue;
				ListViewItem row = lvVariables.Items.Add(item.EngineVariable.Name);
				row.SubItems.Add(Gadgets.GadgetsStore.GetStringRepresentation(item.EngineVariable));
				row.SubItems.Add(item.EngineVariable.Unit);
				row.SubItems.Add(item.VariableOrigin.ToString());
				row.Tag = item;
			}
			lvVariables.EndUpdate();
		}

		private void RefreshValues()
		{
			foreach (ListViewItem row in lvVariables.Items)
				row.SubItems[1].Text = Gadgets.GadgetsStore.GetStringRepresentation((row.Tag as VariableItem).EngineVariable);
		}

		private void lvVariables_DoubleClick(object sender, EventArgs e)
		{
			if (lvVariables.SelectedItems.Count == 0)
				return;
			VariableItem item = lvVariables.SelectedItems[0].Tag as VariableItem;
			using (NodeEditor.ValueEditor editor = new NodeEditor.ValueEditor(item.EngineVariable, m_project.Evaluation.Variables))
			{
				if (editor.ShowDialog(this) == DialogResult.OK)
					SetValue(m_project, item, editor.RawValue, false);
			}
			RefreshValues();
		}

		public static void SetValue(PLCProject project, VariableItem item, object raw_value, bool project_value)
		{
			SetValue(project, item.EngineVariable, raw_value, project_value);
		}

		/// <summary>
		/// Sets the value where the program runs: on the connected device, else in the IDE's
		/// engine. A project value (a default or parameter) is always set in the IDE's engine too.
		/// </summary>
		public static void SetValue(PLCProject project, IVariable variable, object raw_value, bool project_value)
		{
			if (variable == null)
				return;
			if (project.RemoteDeviceSynchronizer != null)
			{
				VariableImageList images = new VariableImageList();
				images.AddVariable(new VariableImage(variable.GUID, raw_value, VariableImage.GetVariableType(variable), ValueAttributes.NowAndGoodManual));
				project.RemoteDeviceSynchronizer.SetVariables(images);
			}
			if (project_value || project.RemoteDeviceSynchronizer == null)
			{
				variable.SetValue(raw_value, ValueAttributes.NowAndGoodManual);
				variable.CommitValue(true, true);
			}
		}

		/// <summary>Edits a variable's name and unit (read only while the project runs).</summary>
		public static void EditVariable(VariableItem item, PLCProject project, IIDEAutomation ide_automation)
		{
			using (HWAccess.VariableForm form = new HWAccess.VariableForm())
			{
				form.CommunicationParameters = false;
				form.cmProperties.SetSWVariableControls(item.EngineVariable, !project.InRunMode());
				if (form.ShowDialog(ide_automation.MainForm) == DialogResult.OK && !project.InRunMode())
				{
					IVariable edited;
					form.cmProperties.GetSWVariableControls(item.EngineVariable, out edited);
					item.EngineVariable.Name = edited.Name;
					item.EngineVariable.Unit = edited.Unit;
				}
			}
		}

		/// <summary>Docks a history graph of the variables in the main window.</summary>
		public static void CreateHistoryWindow(PLCProject project, IIDEAutomation ide_automation, VariableItem[] variables)
		{
			HistoryMonitorGraph graph = new HistoryMonitorGraph();
			graph.FillLines(variables);
			UIPanel panel = new UIPanel();
			panel.Name = "History" + Guid.NewGuid().ToString("N");
			panel.Text = "History - " + project.Name;
			panel.InnerContainer = new UIPanelInnerContainer();
			graph.Dock = DockStyle.Fill;
			graph.Tag = project;
			panel.InnerContainer.Controls.Add(graph);
			panel.Tag = "History"; // the tool panels the main form removes before saving its layout are known by their tag
			m_history_panels.Add(panel);
			(ide_automation.MainForm as MainForm).uiMainPanelManager.Panels.Add(panel);
		}

		/// <summary>Drops from the project's history graphs the variables it no longer has.</summary>
		public static void CleanupVariablesInHistoryWindow(PLCProject project, IIDEAutomation ide_automation)
		{
			foreach (UIPanel panel in m_history_panels)
				if (panel.InnerContainer.Controls[0].Tag == project)
					(panel.InnerContainer.Controls[0] as HistoryMonitorGraph).CleanupLines(project.Evaluation.Variables);
		}

		/// <summary>A closed history panel releases its graph and leaves the main window.</summary>
		public static void PanelManger_PanelClosedChanged(object sender, PanelActionEventArgs e)
		{
			UIPanel panel = e.Panel as UIPanel;
			if (panel != null && panel.Closed && m_history_panels.Remove(panel))
			{
				(panel.InnerContainer.Controls[0] as HistoryMonitorGraph).CleanResources();
				(sender as UIPanelManager).Panels.Remove(panel);
			}
		}
	}
}
