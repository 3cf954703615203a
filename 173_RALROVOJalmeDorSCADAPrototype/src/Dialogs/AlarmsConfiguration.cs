/*
 * The dialog builds one ReactionConfiguration and gives that same object to the overview list and
 * to the common-settings wrapper, so both views edit a single instance. Each selection change
 * reported by the list replaces what the grid shows. Cancel writes nothing, and the edited object
 * is discarded with the dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.JalmeDor.SCADA.Prototype.Components.VariablesAccess;

namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
	/// <summary>
	/// Edits the project's alarm reactions, kept in the file the project's AlarmsConfigFilePath
	/// names (a new configuration when there is no file yet): the reactions are listed, the grid
	/// shows the common settings or the reactions selected in the list, and OK saves the file.
	/// </summary>
	public class AlarmsConfiguration : Form
	{
		private TouchEditProject m_project;
		private ReactionConfiguration m_reactionConfiguration;

		private AlarmItemsOverview alarmItemsOverview;
		private PropertyGrid pgReactions;
		private Panel pnButtons;
		private Button btCommonSettings;
		private Button btOK;
		private Button btCancel;

		public AlarmsConfiguration(TouchEditProject project)
		{
			m_project = project;
			InitializeComponent();

			// With no file present the dialog starts from an empty configuration, and OK then
			// writes that configuration to the path.
			m_reactionConfiguration = File.Exists(m_project.AlarmsConfigFilePath)
				? ReactionConfiguration.LoadFromXML(m_project.AlarmsConfigFilePath, null, true)
				: new ReactionConfiguration();
			alarmItemsOverview.InitializeReactionConfiguration(m_reactionConfiguration);
			alarmItemsOverview.ItemsChanged += new ItemsChangedDelegate(alarmItemsOverview_ItemsChanged);
			pgReactions.SelectedObject = new ReactionCommonSettings(m_reactionConfiguration);
		}

		private void alarmItemsOverview_ItemsChanged(ReactionItemHolder[] items)
		{
			// The grid edits all the selected holders at once; a property that differs between
			// them shows as blank.
			pgReactions.SelectedObjects = items;
		}

		private void btCommonSettings_Click(object sender, EventArgs e)
		{
			pgReactions.SelectedObject = new ReactionCommonSettings(m_reactionConfiguration);
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			// If saving throws, DialogResult is never set, so the dialog stays open with the edits
			// still in memory.
			m_reactionConfiguration.SaveToXML(m_project.AlarmsConfigFilePath);
			DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			alarmItemsOverview = new AlarmItemsOverview();
			pgReactions = new PropertyGrid();
			pnButtons = new Panel();
			btCommonSettings = new Button();
			btOK = new Button();
			btCancel = new Button();
			SuspendLayout();

			alarmItemsOverview.Dock = DockStyle.Fill;
			alarmItemsOverview.Name = "alarmItemsOverview";

			pgReactions.Dock = DockStyle.Right;
			pgReactions.Name = "pgReactions";
			pgReactions.Width = 320;

			btCommonSettings.Location = new Point(8, 8);
			btCommonSettings.Name = "btCommonSettings";
			btCommonSettings.Size = new Size(120, 23);
			btCommonSettings.Text = "Common Settings";
			btCommonSettings.Click += new EventHandler(btCommonSettings_Click);

			btOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btOK.Location = new Point(620, 8);
			btOK.Name = "btOK";
			btOK.Size = new Size(75, 23);
			btOK.Text = "OK";
			btOK.Click += new EventHandler(btOK_Click);

			btCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.Location = new Point(701, 8);
			btCancel.Name = "btCancel";
			btCancel.Size = new Size(75, 23);
			btCancel.Text = "Cancel";

			pnButtons.Size = new Size(784, 40); // the dialog's width, which the buttons' anchors keep to
			pnButtons.Controls.AddRange(new Control[] { btCommonSettings, btOK, btCancel });
			pnButtons.Dock = DockStyle.Bottom;

			AcceptButton = btOK;
			CancelButton = btCancel;
			ClientSize = new Size(784, 480);
			Controls.Add(alarmItemsOverview);
			Controls.Add(pgReactions);
			Controls.Add(pnButtons);
			Name = "AlarmsConfiguration";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Alarms Configuration";
			ResumeLayout(false);
		}
	}
}
