/*
 * Exposes a device prototype item for display. It shows the model name, version and library
 * status, read from the wrapped item on every access.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class OneWireCompatiblePrototypeView
    {
        public string ModelDisplayName
        {
            get { return DevicePrototypeProperties.ModelDisplayNameProperty.Get(m_WrappedItem); }
        }

        public Definitions.ProjectModel.CodeVersion Version
        {
            get { return DevicePrototypeProperties.PrototypeVersionIdProperty.Get(m_WrappedItem); }
        }

        public Definitions.LibraryModel.LibraryElementStatus Status
        {
            get { return DevicePrototypeProperties.StatusProperty.Get(m_WrappedItem); }
        }

        Item m_WrappedItem;
        public Item WrappedItem
        {
            get
            {
                return m_WrappedItem;
            }
            // Swapping the item raises no change notification, so bound views keep showing the old
            // values until they re-read.
            set
            {
                m_WrappedItem = value;
            }
        }

        public OneWireCompatiblePrototypeView(Item compatiblePrototype)
        {
            m_WrappedItem = compatiblePrototype;
        }
    }
}
