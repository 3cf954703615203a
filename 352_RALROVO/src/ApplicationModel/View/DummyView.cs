using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Drafting;
using RALROVO.ApplicationModel.Infrastructure.Undoing;

namespace RALROVO.ApplicationModel.View
{
	public class DummyView : IViewModel
	{
		/// <summary>
		/// Placeholder text only, used when the view is displayed.
		/// </summary>
		public override string ToString()
		{
			return "TODO: ....";
		}
	}
}
