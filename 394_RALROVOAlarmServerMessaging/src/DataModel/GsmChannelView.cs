/*
 * Shows a GSM channel in views; on each change to the wrapped model it resets the type label and
 * takes the name from the channel's Id.
 */
using System;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class GsmChannelView : ViewBase
	{
		public GsmChannelView(GsmChannelModel model) : base(model)
		{
		}
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			var model = (ChannelBaseModel)WrappedItem;

			Type = ControlResources.GsmChannel;
			Name = model.Id;
		}
	}
}
