/*
 * Shows a Skype channel in views; each change to the wrapped model resets its name to the channel
 * Id and sets the Skype type label.
 */
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using System;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class SkypeChannelView : ViewBase
	{
		public SkypeChannelView(SkypeChannelModel model) : base(model)
		{
		}
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			var model = (ChannelBaseModel)WrappedItem;

			Name = model.Id;	
			Type = ControlResources.SkypeChannel;
		}
	}
}
