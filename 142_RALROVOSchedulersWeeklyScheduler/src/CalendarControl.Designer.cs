using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
    partial class CalendarControl
    {
        private CalendarBase cbCalendar;
        private Button btFw;
        private Button btRew;
        private Label lbMonth;
        private Button btRewSlow;
        private Button btFwSlow;

        private void InitializeComponent()
        {
            this.cbCalendar = new CalendarBase();
            this.btFw = new Button();
            this.btRew = new Button();
            this.lbMonth = new Label();
            this.btRewSlow = new Button();
            this.btFwSlow = new Button();
            this.SuspendLayout();
            // 
            // cbCalendar
            // 
            this.cbCalendar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cbCalendar.Location = new Point(0, 36);
            this.cbCalendar.Name = "cbCalendar";
            this.cbCalendar.ShownMonth = new DateTime(2008, 6, 11, 0, 0, 0, 0);
            this.cbCalendar.Size = new Size(354, 207);
            this.cbCalendar.TabIndex = 0;
            this.cbCalendar.Text = "cbCalendar";
            // 
            // btFw
            // 
            this.btFw.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btFw.Location = new Point(315, 3);
            this.btFw.Name = "btFw";
            this.btFw.Size = new Size(36, 30);
            this.btFw.TabIndex = 1;
            this.btFw.Text = ">>";
            this.btFw.Click += new EventHandler(this.btFw_Click);
            // 
            // btRew
            // 
            this.btRew.Location = new Point(3, 3);
            this.btRew.Name = "btRew";
            this.btRew.Size = new Size(36, 30);
            this.btRew.TabIndex = 2;
            this.btRew.Text = "<<";
            this.btRew.Click += new EventHandler(this.btRew_Click);
            // 
            // lbMonth
            // 
            this.lbMonth.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lbMonth.Location = new Point(79, 3);
            this.lbMonth.Name = "lbMonth";
            this.lbMonth.Size = new Size(197, 30);
            this.lbMonth.Text = "lbMonth";
            this.lbMonth.TextAlign = ContentAlignment.TopCenter;
            // 
            // btRewSlow
            // 
            this.btRewSlow.Location = new Point(45, 3);
            this.btRewSlow.Name = "btRewSlow";
            this.btRewSlow.Size = new Size(36, 30);
            this.btRewSlow.TabIndex = 4;
            this.btRewSlow.Text = "<";
            this.btRewSlow.Click += new EventHandler(this.btRewSlow_Click);
            // 
            // btFwSlow
            // 
            this.btFwSlow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btFwSlow.Location = new Point(273, 3);
            this.btFwSlow.Name = "btFwSlow";
            this.btFwSlow.Size = new Size(36, 30);
            this.btFwSlow.TabIndex = 5;
            this.btFwSlow.Text = ">";
            this.btFwSlow.Click += new EventHandler(this.btFwSlow_Click);
            // 
            // CalendarControl
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.btFwSlow);
            this.Controls.Add(this.btRewSlow);
            this.Controls.Add(this.btRew);
            this.Controls.Add(this.btFw);
            this.Controls.Add(this.cbCalendar);
            this.Controls.Add(this.lbMonth);
            this.Name = "CalendarControl";
            this.Size = new Size(354, 243);
            this.ResumeLayout(false);
        }
    }
}
