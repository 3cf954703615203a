namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	/// <summary>
	/// Open and channel parameters of an IDataUpdateChannel; each channel declares its own.
	/// </summary>
	public interface IUpdateChannelOpenParameters
	{
	}

	public interface IUpdateChannelSetParameters
	{
	}
}
