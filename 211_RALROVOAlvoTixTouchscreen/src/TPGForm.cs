/*
 * Shows a dialog for editing one weekly time program. The constructor builds a scheduler control
 * from the given value and description, plus OK and Cancel buttons, in a 640x480 client area; the
 * scheduler stretches with the window and the buttons stay at the bottom right. EditedTPGValue
 * starts as the value passed in and is replaced only when OK is pressed and the scheduler allows
 * closing. TranslateForm can relabel the buttons afterwards.
 */
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.Schedulers.WeeklyScheduler;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// Edits a time program (TPG) in the weekly scheduler, set up by the TPG's description; read
	/// only unless operating is allowed. OK gives the edited value in EditedTPGValue.
	/// </summary>
	public class TPGForm : Form
	{
		private WeeklySchedulerUserControl m_scheduler;
		private Button btOK, btCancel;

		public TPGValue EditedTPGValue { get; private set; }

		public TPGForm(TPGValue value, string description, bool allow_operate)
		{
			// Cancel, Escape or closing the window never touches this again, so after any dialog
			// result it still holds the original value.
			EditedTPGValue = value;
			m_scheduler = new WeeklySchedulerUserControl(description, value);
			// With operating not allowed the scheduler only displays the program, and OK below is
			// disabled, so the only way out is Cancel.
			m_scheduler.ReadOnly = !allow_operate;
			m_scheduler.SetBounds(5, 5, 630, 420);
			m_scheduler.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			btOK = new Button();
			btOK.Text = "OK";
			// The Tag keeps the untranslated key that TranslateForm looks up, so Text can be
			// replaced without losing it.
			btOK.Tag = "OK";
			btOK.Enabled = allow_operate;
			btOK.SetBounds(440, 435, 95, 40);
			btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// When CanClose returns false nothing happens: the dialog stays open and
			// EditedTPGValue keeps its earlier value.
			btOK.Click += delegate
			{
				if (m_scheduler.CanClose())
				{
					EditedTPGValue = m_scheduler.CreateTPGValue();
					// Setting DialogResult closes a form shown with ShowDialog and returns OK to
					// the caller.
					DialogResult = DialogResult.OK;
				}
			};
			btCancel = new Button();
			btCancel.Text = "Cancel";
			btCancel.Tag = "Cancel";
			// Cancel needs no click handler, because its DialogResult closes the dialog on its
			// own.
			btCancel.DialogResult = DialogResult.Cancel;
			btCancel.SetBounds(540, 435, 95, 40);
			btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { m_scheduler, btOK, btCancel });
			// Makes the Escape key press Cancel.
			CancelButton = btCancel;
			ClientSize = new Size(640, 480);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Time program";
		}

		internal void TranslateForm(LocalizationDictionary localizationDictionary)
		{
			// The Tag is the lookup key and the current Text is passed as the fallback, so an
			// untranslated key leaves the English label in place.
			btOK.Text = localizationDictionary.GetTranslatedText(btOK.Tag as string, btOK.Text);
			btCancel.Text = localizationDictionary.GetTranslatedText(btCancel.Tag as string, btCancel.Text);
		}
	}
}
