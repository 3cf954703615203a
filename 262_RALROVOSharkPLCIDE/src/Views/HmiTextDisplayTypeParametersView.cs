/*
 * Exposes the ImportHmiVariables flag of a wrapped HmiTextDisplayTypeParameters object as a
 * property: reads come straight from the wrapped item, and writes go through the base class's
 * DoPropertyChange with the property's name.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions;


namespace RALROVO.SharkPLC.IDE.Views
{
    public class HmiTextDisplayTypeParametersView : ViewModelBase<HmiTextDisplayTypeParameters>
    {
        public bool ImportHmiVariables
        {
            get
            {
                return WrappedItem.ImportHmiVariables;
            }
            set
            {
                DoPropertyChange(ref WrappedItem.ImportHmiVariables, "ImportHmiVariables", value);
            }
        }

        /// <summary>
        /// Hands the parameters to the base class, which exposes them as WrappedItem.
        /// </summary>
        public HmiTextDisplayTypeParametersView(HmiTextDisplayTypeParameters dpTableDisplayTypeParameters)
            : base(dpTableDisplayTypeParameters)
        {
        }
    }
}
