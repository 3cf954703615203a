/*
 * Shows a Twitter channel in views; each change to the wrapped model resets its name to the
 * channel Id and sets the Twitter type label.
 */
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using System;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class TwitterChannelView : ViewBase
	{
		public TwitterChannelView(TwitterChannelModel model) : base(model)
		{
		}
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			var model = (TwitterChannelModel)WrappedItem;

			Name = model.Id;			
			Type = ControlResources.TwitterChannel;
		}
	}
}
