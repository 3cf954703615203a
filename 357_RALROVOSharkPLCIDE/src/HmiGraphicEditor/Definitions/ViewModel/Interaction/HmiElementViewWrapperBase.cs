/*
 * Implements IHmiElementView by forwarding its position, size, parent and gadget members to an
 * element view held by the ModelViewModel base. This lets a view model stand in wherever an
 * element view is expected. Every getter and setter passes straight through with no copy or
 * caching. Writes through the wrapper therefore land on the wrapped element at once, and reads
 * always reflect its current state. IsGadget and GadgetName offer no setter, so they can only be
 * read here.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public class HmiElementViewWrapperBase : ModelViewModel<IHmiElementView>, IHmiElementView
    {
        /// <summary>
        /// The element goes to the base, and every accessor below reaches it through WrappedItem.
        /// </summary>
        public HmiElementViewWrapperBase(IHmiElementView element) : base("", element)
        {

        }

        public IParentInfo<object> ParentInfo
        {
            get
            {
                return WrappedItem.ParentInfo;
            }
            set
            {
                WrappedItem.ParentInfo = value;
            }
        }

        /// <summary>
        /// Width and Height are nullable, and null passes through in both directions unchanged.
        /// </summary>
        public int? Width
        {
            get
            {
                return WrappedItem.Width;
            }
            set
            {
                WrappedItem.Width = value;
            }
        }

        public int? Height
        {
            get
            {
                return WrappedItem.Height;
            }
            set
            {
                WrappedItem.Height = value;
            }
        }

        public int Top
        {
            get
            {
                return WrappedItem.Top;
            }
            set
            {
                WrappedItem.Top = value;
            }
        }

        public int Left
        {
            get
            {
                return WrappedItem.Left;
            }
            set
            {
                WrappedItem.Left = value;
            }
        }

        public bool IsGadget
        {
            get
            {
                return WrappedItem.IsGadget;
            }
        }

        public string GadgetName
        {
            get
            {
                return WrappedItem.GadgetName;
            }
        }

        /// <summary>
        /// Returns whatever data model the wrapped view returns, rather than building one of its
        /// own.
        /// </summary>
        public HmiElement GetDataModel()
        {
            return WrappedItem.GetDataModel();
        }


    }
}
