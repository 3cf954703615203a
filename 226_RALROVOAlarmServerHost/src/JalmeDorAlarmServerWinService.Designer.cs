namespace RALROVO.AlarmServer.Host
{
    partial class JalmeDorAlarmServerWinService
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "ZalnofenAlarmServerWinService";
        }
    }
}
