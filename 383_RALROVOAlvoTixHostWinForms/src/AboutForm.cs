/*
 * Builds the runtime's About box in code, showing the product name, the running assembly's version
 * and an OK button that closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Host.WinForms
{
    /// <summary>Help/About of the runtime: product name, version and the OK button.</summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Label lbProduct = new Label();
            lbProduct.Text = "JalmeDor AlvoTix runtime";
            lbProduct.Font = new Font(Font, FontStyle.Bold);
            lbProduct.Location = new Point(16, 16);
            lbProduct.Size = new Size(280, 20);

            Label lbVersion = new Label();
            lbVersion.Text = "Version " + typeof(WinRuntimeMainForm).Assembly.GetName().Version;
            lbVersion.Location = new Point(16, 44);
            lbVersion.Size = new Size(280, 20);

            Button btOK = new Button();
            btOK.Text = "OK";
            // When the form is shown with ShowDialog, this result closes it, and AcceptButton
            // makes Enter do the same.
            btOK.DialogResult = DialogResult.OK;
            btOK.Location = new Point(220, 76);

            Controls.AddRange(new Control[] { lbProduct, lbVersion, btOK });
            AcceptButton = btOK;
            ClientSize = new Size(310, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About JalmeDor AlvoTix runtime";
        }
    }
}
