using System;
using System.Collections;
namespace RALROVO.AlarmServer.Messaging.DataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.DataModel;
    /// <summary>
    /// Represents a view for channels.
    /// </summary>
    public class ChannelsNamedView : ConfigurationCollectionNamedView, ICopyPaste
    {
        #region Ctor
        public ChannelsNamedView(ConfigurationModel cfmodel,IEnumerable collection):base(cfmodel,collection)
        {
            Name = Resources.ControlResources.ChannelsViewName;
        }
        #endregion

        #region Implementation of ICopyPaste

        /// <summary>
        /// Determines if this view can copy.
        /// </summary>
        /// <returns></returns>
        public bool CanCopy()
        {
            return false;
        }

        /// <summary>
        /// Determines if paste is possible for <paramref name="o"/>
        /// </summary>
        /// <param name="o"></param>
        /// <returns>true if paste permitted</returns>
        public bool CanPaste(IRalrovoSerializable o)
        {
            // Only channel models are accepted; Paste below throws for anything this rejects.
            return (o is ChannelBaseModel);
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns></returns>
        public IRalrovoSerializable Copy()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pastes the specified o.
        /// </summary>
        /// <param name="o">The o.</param>
        public void Paste(IRalrovoSerializable o)
        {
            if (o is ChannelBaseModel)
            {
                // The pasted channel is added directly under the configuration model.
                ConfigurationModel.AddSuccessor((ChannelBaseModel)o);
            }
            else
            {
                // Callers are expected to check CanPaste first; other types are refused here.
                throw new ArgumentException();
            }
        }
        #endregion

    }
}
