/*
 * An IViewModel with no members beyond a fixed ToString text.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View
{
	public class DummyView : IViewModel
	{
		public override string ToString()
		{
			return "TODO: ....";
		}
	}
}
