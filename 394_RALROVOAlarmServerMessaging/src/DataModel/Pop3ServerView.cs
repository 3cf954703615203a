using RALROVO.DataModel;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// Tree node view for <see cref="Pop3ServerModel"/>.
    /// </summary>
    public class Pop3ServerView : ViewBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pop3ServerView"/> class.
        /// </summary>
        /// <param name="model">The model for the view.</param>
        public Pop3ServerView(Pop3ServerModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Updates the display of the object.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        /// <remarks>
        /// Updates the view (<see cref="Pop3ServerView"></see>) based on the properties of the model.
        /// </remarks>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Type and Name are refreshed on every property change, so a renamed Id shows up in
            // the tree right away.
            base.OnWrappedItemPropertyChanged(propertyName);
            Type = Resources.ControlResources.Pop3Server;
            Name = ((ChannelBaseModel)WrappedItem).Id;
        }
    }
}
