using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.CacheModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extension;
using RALROVO.Domain2.Shared.Filter;
using StatServer.Clients.Shared;

namespace RALROVO.Domain2.Store.Rules
{
	class StoreRules_GenericGroup
	{
		#region Internal Classes

		private class GenericGroup
		{
		}

		#endregion //Internal Classes
	}
}
