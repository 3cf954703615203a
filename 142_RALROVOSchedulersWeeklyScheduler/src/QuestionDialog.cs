using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// Asks a question with one button per answer (written from CalendarTextEditOverview, its
	/// caller). Answer is the index of the clicked option, or the last option when closed.
	/// </summary>
	public class QuestionDialog : Form
	{
		private int m_answer;

		public int Answer
		{
			get { return m_answer; }
		}

		public QuestionDialog(string question, List<string> options)
		{
			m_answer = options.Count - 1;
			Text = question;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			Label lb = new Label();
			lb.Text = question;
			lb.AutoSize = true;
			lb.Location = new Point(10, 10);
			Controls.Add(lb);
			for (int i = 0; i < options.Count; i++)
			{
				Button b = new Button();
				b.Text = options[i];
				b.Tag = i;
				b.Size = new Size(260, 23);
				b.Location = new Point(10, 40 + i * 28);
				b.Click += delegate(object sender, System.EventArgs e) { m_answer = (int)((Button)sender).Tag; DialogResult = DialogResult.OK; };
				Controls.Add(b);
			}
			ClientSize = new Size(280, 50 + options.Count * 28);
		}
	}
}
