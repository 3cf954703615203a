/*
 * Shows an SMTP server model in a list and, on every wrapped property change, refreshes Name from
 * the model's Id and sets the SMTP server type label.
 */
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    public class SmtpServerView : ViewBase
    {
        public SmtpServerView(SmtpServerModel model)
            : base(model)
        { }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            var model = (SmtpServerModel)WrappedItem;
            Name = model.Id;
            Type = ControlResources.SmtpServer;
        }

    }
}
