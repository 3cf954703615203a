namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// DP property changed event information.
	/// </summary>
	/// <param name="property">A property that has been changed.</param>
	public delegate void OnDPPropertyChangedEventHandler(DPProperty property);
}
