/*
 * Dialog showing progress while a configuration table is read; its internal labels are open for
 * other code in the assembly to fill, and Cancel closes it with DialogResult.Cancel.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.FenteVoPX
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	
	public class ProgressDetectionForm : Form
	{
		private IContainer components;
		internal Label lbLastObject;
		private Label label1;
		private Button btCancel;
		private Label label2;
		internal Label lbConfigurationObject;
		internal Label lbObjectCount;
		private Label lbObjectCountText;

		public ProgressDetectionForm()
		{
			this.InitializeComponent();
			// Starts blank, since the designer gives this label no text.
			this.lbLastObject.Text = "";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lbLastObject = new Label();
			this.label1 = new Label();
			this.btCancel = new Button();
			this.label2 = new Label();
			this.lbConfigurationObject = new Label();
			this.lbObjectCount = new Label();
			this.lbObjectCountText = new Label();
			base.SuspendLayout();
			this.lbLastObject.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.lbLastObject.Location = new Point(0xbb, 0x2b);
			this.lbLastObject.Name = "lbLastObject";
			this.lbLastObject.Size = new Size(0x1de, 0x10);
			this.lbLastObject.TabIndex = 0x17;
			this.label1.Location = new Point(12, 0x2b);
			this.label1.Name = "label1";
			this.label1.Size = new Size(0x94, 0x10);
			this.label1.TabIndex = 0x16;
			this.label1.Text = "Last detected commObject";
			this.btCancel.Anchor = AnchorStyles.Bottom;
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.Location = new Point(0x12f, 0x6d);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(0x4b, 0x17);
			this.btCancel.TabIndex = 20;
			this.btCancel.Text = "Cancel";
			this.label2.Location = new Point(12, 0x11);
			this.label2.Name = "label2";
			this.label2.Size = new Size(0xa9, 0x10);
			this.label2.TabIndex = 0x1a;
			this.label2.Text = "Currrent configuration object No.";
			this.lbConfigurationObject.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.lbConfigurationObject.Location = new Point(0xbb, 0x11);
			this.lbConfigurationObject.Name = "lbConfigurationObject";
			this.lbConfigurationObject.Size = new Size(0x1e1, 0x10);
			this.lbConfigurationObject.TabIndex = 0x1b;
			this.lbObjectCount.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.lbObjectCount.Location = new Point(0xbb, 0x45);
			this.lbObjectCount.Name = "lbObjectCount";
			this.lbObjectCount.Size = new Size(0x1e1, 0x10);
			this.lbObjectCount.TabIndex = 0x1d;
			this.lbObjectCountText.Location = new Point(12, 0x45);
			this.lbObjectCountText.Name = "lbObjectCountText";
			this.lbObjectCountText.Size = new Size(160, 0x10);
			this.lbObjectCountText.TabIndex = 30;
			this.lbObjectCountText.Text = "Count of detected Objects";
			this.AcceptButton = this.btCancel;
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.CancelButton = this.btCancel;
			base.ClientSize = new Size(680, 0x90);
			base.Controls.Add(this.lbObjectCountText);
			base.Controls.Add(this.lbObjectCount);
			base.Controls.Add(this.lbConfigurationObject);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.lbLastObject);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.btCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "ProgressDetectionForm";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Reading configuration table";
			base.TopMost = true;
			base.ResumeLayout(false);
		}
	}
}
