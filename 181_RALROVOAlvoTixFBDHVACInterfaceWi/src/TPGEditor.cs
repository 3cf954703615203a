/*
 * Shows a modal dialog that edits a TPGValue in a weekly scheduler control. The constructor first
 * loads the XML schedule definition and then the existing events. OK or Cancel closes the dialog,
 * and the caller then reads EditedTPGValue, which is built from the control's current state each
 * time it is read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.Schedulers.WeeklyScheduler;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms {
    public class TPGEditor : Form {
        private IContainer components;
        private Button btCancel;
        private Button btOk;
        private WeeklySchedulerUserControl weeklySchedulerUserControl;

        //#####
        //Properties
        //#####

        public TPGValue EditedTPGValue => weeklySchedulerUserControl.CreateTPGValue();

        
        //#####
        //Public functions
        //#####

		public TPGEditor(TPGValue tpg_value, string xml_tpg_definition) {
			InitializeComponent();

            weeklySchedulerUserControl.InitializeControl(xml_tpg_definition);
            weeklySchedulerUserControl.InitializeTPGEvents(tpg_value);
		}
        
        private void TPGEditor_FormClosing(object sender, FormClosingEventArgs e) {
            // Only a close with the OK result is checked, so Cancel never asks the control whether
            // it can close.
            if(DialogResult == DialogResult.OK) {
                // Keeps the dialog open while the scheduler control refuses to close.
                e.Cancel = !weeklySchedulerUserControl.CanClose();
            }
        }

        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TPGEditor));
            btCancel = new Button();
            btOk = new Button();
            weeklySchedulerUserControl = new WeeklySchedulerUserControl();
            SuspendLayout();
            // 
            // btCancel
            // 
            btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Location = new Point(516, 271);
            btCancel.Name = "btCancel";
            btCancel.Size = new Size(75, 23);
            btCancel.TabIndex = 2;
            btCancel.Text = "Cancel";
            btCancel.UseVisualStyleBackColor = true;
            // 
            // btOk
            // 
            btOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btOk.DialogResult = DialogResult.OK;
            btOk.Location = new Point(435, 271);
            btOk.Name = "btOk";
            btOk.Size = new Size(75, 23);
            btOk.TabIndex = 1;
            btOk.Text = "OK";
            btOk.UseVisualStyleBackColor = true;
            // 
            // weeklySchedulerUserControl
            // 
            weeklySchedulerUserControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            weeklySchedulerUserControl.DaysNames = (ArrayList)resources.GetObject("weeklySchedulerUserControl.DaysNames");
            weeklySchedulerUserControl.GridTimeStep = TimeSpan.Parse("00:10:00");
            weeklySchedulerUserControl.Location = new Point(12, 12);
            weeklySchedulerUserControl.Name = "weeklySchedulerUserControl";
            weeklySchedulerUserControl.ReadOnly = false;
            weeklySchedulerUserControl.Size = new Size(589, 236);
            weeklySchedulerUserControl.TabIndex = 0;
            // 
            // TPGEditor
            // 
            AcceptButton = btOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btCancel;
            ClientSize = new Size(603, 306);
            Controls.Add(weeklySchedulerUserControl);
            Controls.Add(btOk);
            Controls.Add(btCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TPGEditor";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Time program editor";
            FormClosing += new FormClosingEventHandler(TPGEditor_FormClosing);
            ResumeLayout(false);
        }
    }
}
