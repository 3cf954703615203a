using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	public partial class CalendarBase : Control
	{
		private void InitializeComponent()
		{
		}
	}
}
