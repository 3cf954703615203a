using System;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.AlarmsRepository.Runtime;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// Shows one alarm (the newest raised, or the one an alarm indicator stands for) and lets the
	/// operator acknowledge (1) or reset (2) it through the given delegate, as the alarm overview
	/// does; both stay disabled unless operating is allowed.
	/// </summary>
	public class AlarmDialog : Form
	{
		private SetValueDelegate m_set_value_delegate;
		private AlarmsHistoryManipulation m_alarms_manipulation;
		private AlarmItem m_alarm_item;
		private Label lbAlarm;
		private Button btAcknowledge, btReset, btClose;

		public AlarmDialog(SetValueDelegate set_value_delegate, AlarmsHistoryManipulation alarms_manipulation)
		{
			m_set_value_delegate = set_value_delegate;
			m_alarms_manipulation = alarms_manipulation;
			lbAlarm = new Label();
			lbAlarm.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
			lbAlarm.TextAlign = ContentAlignment.MiddleCenter;
			lbAlarm.SetBounds(10, 10, 420, 90);
			btAcknowledge = Button("Acknowledge", 10, delegate { SetValue(1); });
			btReset = Button("Reset", 155, delegate { SetValue(2); });
			btClose = Button("Close", 300, delegate { Close(); });
			Controls.Add(lbAlarm);
			ClientSize = new Size(440, 170);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			Text = "Alarm";
		}

		private Button Button(string text, int x, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.Tag = text;
			b.SetBounds(x, 110, 130, 50);
			b.Click += click;
			Controls.Add(b);
			return b;
		}

		private void SetValue(int val)
		{
			if (m_alarm_item != null && m_set_value_delegate != null)
				m_set_value_delegate(m_alarm_item.VariableId, m_alarm_item.Variable.GUID, val);
		}

		internal void TranslateForm(LocalizationDictionary localizationDictionary)
		{
			foreach (Button b in new Button[] { btAcknowledge, btReset, btClose })
				b.Text = localizationDictionary.GetTranslatedText(b.Tag as string, b.Text);
		}

		public void SetAllowOperate(bool allow)
		{
			btAcknowledge.Enabled = btReset.Enabled = allow;
		}

		/// <summary>Null clears the dialog.</summary>
		public void SetAlarmItem(AlarmItem alarm_item)
		{
			m_alarm_item = alarm_item;
			lbAlarm.Text = alarm_item != null ? alarm_item.UserDescription : "";
		}
	}
}
