using RALROVO.Core.UndoRedo;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.WrapperViews;
using RALROVO.DataModel;

using RALROVO.Core.Persistence.Serialization;
namespace RALROVO.AlarmServer.Messaging.DataModel 
{
    /// <summary>
    /// True condition model
    /// </summary>
    [Undoable]
    [SerializationGuid("ADD923CC-40BC-4c65-9265-8D415FCF3D49")]
    public class TrueConditionModel : RALROVO.AlarmServer.Messaging.DataModel.ConditionModel
    {
        #region Implementation of NodeDataModel

        /// <summary>
        /// Determines if this node can paste the specified data model.
        /// </summary>
        /// <param name="o">The data model.</param>
        /// <returns>true if paste permitted.</returns>
        public override bool CanPaste(IRalrovoSerializable o)
        {
            // This condition has no settings or children; it is declared undoable and serializable
            // like the other conditions, and pasting is always refused.
            return false;
        }
        #endregion
    }
}
