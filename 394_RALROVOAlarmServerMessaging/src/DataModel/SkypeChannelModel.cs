/*
 * Skype channel node. It adds no state to the channel base, but its own serialization GUID lets it
 * be stored and restored as a separate type.
 */
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	[Undoable]
	[SerializationGuid("1AB07238-4037-4a8f-86E0-7A7428CD3D24")]	
	public class SkypeChannelModel : ChannelBaseModel
	{
        public SkypeChannelModel()
		{
		}
	}
}
