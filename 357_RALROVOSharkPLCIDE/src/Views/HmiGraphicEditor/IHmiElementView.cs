/*
 * A selectable view of an HMI element that returns its HmiElement data model and carries parent
 * info and placement.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public interface IHmiElementView : IViewModel, ISelectable
    {
        HmiElement GetDataModel();

        public IParentInfo<object> ParentInfo { get;set; }

        /// <summary>
        /// Width and Height are nullable, unlike Top and Left.
        /// </summary>
        public int? Width { get; set; }

        public int? Height { get; set; }

        public int Top { get; set; }

        public int Left { get; set; }

        public bool IsGadget { get; }

        public string GadgetName { get; }
    }
}
