using System;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	// Delegate for notification of another GUI item about changing data in this one:
	public delegate void ItemsChangedDelegate(ReactionItemHolder[] items);
}
