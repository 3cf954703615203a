/*
 * Wraps a device prototype Item for a commissioning dialog. Model display name, version and status
 * are read from the item through DevicePrototypeProperties on each access, so they always reflect
 * whichever item is currently wrapped, and WrappedItem can be replaced at any time.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CommissioningCompatiblePrototypeView
    {
        private Item m_WrappedItem = null;

        public CommissioningCompatiblePrototypeView(Item compatiblePrototype)
        {
            m_WrappedItem = compatiblePrototype;
        }


        public string ModelDisplayName { get { return DevicePrototypeProperties.ModelDisplayNameProperty.Get(m_WrappedItem); } }

        public CodeVersion Version { get { return DevicePrototypeProperties.PrototypeVersionIdProperty.Get(m_WrappedItem); } }

        public LibraryElementStatus Status { get { return DevicePrototypeProperties.StatusProperty.Get(m_WrappedItem); } }

        public Item WrappedItem { get { return m_WrappedItem; } set { m_WrappedItem = value; } }
    }
}
