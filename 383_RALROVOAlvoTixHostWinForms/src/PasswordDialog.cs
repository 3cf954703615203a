/*
 * Builds a small modal dialog with a masked password box and OK and Cancel buttons. The caller
 * reads the typed text from the public edPassword field after the dialog closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Host.WinForms
{
    /// <summary>Asks for the restore-and-close password; the main form compares edPassword's text.</summary>
    public class PasswordDialog : Form
    {
        /// <summary>
        /// The field is public so the caller can read Text once ShowDialog returns.
        /// </summary>
        public TextBox edPassword;

        public PasswordDialog()
        {
            Label lbPassword = new Label();
            lbPassword.Text = "Password";
            lbPassword.Location = new Point(12, 15);
            lbPassword.Size = new Size(70, 20);

            edPassword = new TextBox();
            // Every typed character is shown as '*'.
            edPassword.PasswordChar = '*';
            edPassword.Location = new Point(88, 12);
            edPassword.Size = new Size(180, 20);

            Button btOK = new Button();
            btOK.Text = "OK";
            btOK.DialogResult = DialogResult.OK;
            btOK.Location = new Point(112, 44);

            Button btCancel = new Button();
            btCancel.Text = "Cancel";
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Location = new Point(193, 44);

            Controls.AddRange(new Control[] { lbPassword, edPassword, btOK, btCancel });
            AcceptButton = btOK;
            // Enter closes the dialog as OK and Escape as Cancel, through the DialogResult on each
            // button.
            CancelButton = btCancel;
            ClientSize = new Size(280, 78);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "JalmeDor AlvoTix";
        }
    }
}
