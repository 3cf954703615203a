/*
 * Wraps a VariableModel in a view model created with the "default" key. It exposes the variable's
 * FullPath as Name, so lists of these show full paths.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public class VariableModelView : ModelViewModel<VariableModel>
    {
        #region Public properties

        public string Name
        {
            get { return this.WrappedItem.FullPath; }
        }

        #endregion

        #region .ctor

        public VariableModelView(VariableModel variable)
            : base("default", variable)
        {
        }

        #endregion
    }
}
