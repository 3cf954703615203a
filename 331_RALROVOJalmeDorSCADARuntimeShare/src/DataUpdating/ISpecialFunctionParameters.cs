namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	/// <summary>
	/// Parameters of IDataUpdatingDriver.SpecialFunction; each driver declares its own.
	/// </summary>
	public interface ISpecialFunctionInParameters
	{
	}

	public interface ISpecialFunctionOutParameters
	{
	}
}
