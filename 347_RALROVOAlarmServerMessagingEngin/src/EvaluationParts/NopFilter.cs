/*
 * Filter that keeps every element, so it mirrors its source while producing its own added/removed
 * diff.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class NopFilter : CollectionFilter
	{
		public NopFilter()
		{
		}

		public NopFilter(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			return false;
		}
	}
}
