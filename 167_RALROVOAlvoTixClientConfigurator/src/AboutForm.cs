/*
 * Builds a small fixed-size About dialog entirely in code, with no designer file. It shows the
 * product name in bold, the version text produced by AlvoTixVersionParser, and an OK button that
 * closes it.
 */
using System.Drawing;
using System.Windows.Forms;
using RALROVO.CodeSnippets.Versions.Parsers;

namespace RALROVO.AlvoTix.Client.Configurator
{
	/// <summary>Help/About of the client configurator: product name, version and the OK button.</summary>
	public class AboutForm : Form
	{
		public AboutForm()
		{
			Label lbProduct = new Label();
			lbProduct.Text = "AlvoTix client configurator";
			lbProduct.Font = new Font(Font, FontStyle.Bold);
			lbProduct.SetBounds(16, 16, 280, 20);
			Label lbVersion = new Label();
			// The version is read from the metadata of the assembly that holds AboutForm, so it is
			// the configurator's own version.
			lbVersion.Text = "Version " + AlvoTixVersionParser.GetVersionText(typeof(AboutForm).Assembly.GetName().Version);
			lbVersion.SetBounds(16, 44, 280, 20);
			Button btOK = new Button();
			btOK.Text = "OK";
			// Setting DialogResult makes this button close a modal ShowDialog without any Click
			// handler. AcceptButton below lets Enter do the same.
			btOK.DialogResult = DialogResult.OK;
			btOK.Location = new Point(220, 76);
			Controls.AddRange(new Control[] { lbProduct, lbVersion, btOK });
			AcceptButton = btOK;
			ClientSize = new Size(310, 112);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "About AlvoTix client configurator";
		}
	}
}
