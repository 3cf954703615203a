/*
 * An empty group-rules class holding a private nested class with no members.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;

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
