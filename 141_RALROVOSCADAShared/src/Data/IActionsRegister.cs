using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// A special register of actions that a Datapoint provides and which may or shall be available for use on in the project.
	/// </summary>
    public interface IActionsRegister
    {
		/// <summary>
		/// Adds an action.
		/// </summary>
		/// <param name="action">The action to add and register in the system.</param>
		/// <param name="dp">The data point associated to the action.</param>
		/// <returns><c>True</c> if this action was successfully added, <c>false</c> otherwise (for example when an action with the same name has already been registered).</returns>
        bool AddAction(System.Action action, DataPoint dp);
    }
}
