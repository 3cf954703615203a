namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Defines the prototype of the method called when an action of the command has been executed.
	/// </summary>
	/// <param name="action">The command that has been executed.</param>
	/// <param name="parameter">The parameter according to which the change was done.</param>
    public delegate bool ActionExecutedDelegate(DPActionProperty action, object parameter);
}
