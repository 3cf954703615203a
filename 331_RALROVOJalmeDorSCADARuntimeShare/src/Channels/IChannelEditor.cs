/*
 * Contract for a channel settings editor, which ChannelEditorsManager files under its ChannelGUID.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	public interface IChannelEditor
	{
		Guid ChannelGUID { get;}
		void SetParameters(IDataUpdateChannel channel);
	}
}
