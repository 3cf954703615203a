namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// SCADA blocked - status has been changed.
	/// </summary>
	/// <param name="blockStatus">New block status.</param>
    public delegate void BlockStatusChangedDelegate(BlockStatus blockStatus);
}
