/*
 * Display view for a web service channel; on each wrapped-item property change it sets Name to the
 * channel Id and Type to a fixed resource label.
 */
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
  public class TelrirelWebServiceChannelView : ViewBase
  {
    public TelrirelWebServiceChannelView(TelrirelWebServiceChannelModel model)
      : base(model)
    {

    }


    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

      var channel = (TelrirelWebServiceChannelModel)WrappedItem;

      Name = channel.Id;
      Type = ControlResources.TelrirelWebService;
    }
  }
}
