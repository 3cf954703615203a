/*
 * Keeps alarm points whose current generic state has every ActiveBits bit set and no NonActiveBits
 * bit set.
 */
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionSimpleStateApFilter : CollectionFilter
	{
		public State ActiveBits;
		public State NonActiveBits;

		public CollectionSimpleStateApFilter()
		{
		}

		public CollectionSimpleStateApFilter(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			// The direct cast means every element must be an AlarmPoint. Example: ActiveBits 01
			// with NonActiveBits 10 keeps state 01 but drops 11 and 00.
			var state = ((AlarmPoint)value).CurrentRecord.GenericState;
			return !(((state & ActiveBits) == ActiveBits) && ((state & NonActiveBits) == 0));
		}
	}
}
