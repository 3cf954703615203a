/*
 * Wraps a VariableModel together with the controller item to show per-controller compilation data
 * for a variable. CommId looks up the variable's id in the controller's persistent variable id
 * map, and VmUid looks up the section UID in the controller's section map. Either shows "-" when
 * the module origin, controller or variable is missing or when the lookup finds nothing.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class VariableFlagsView : ModelViewModel<VariableModel>
    {
        public Item Controller { get; private set; }

        public string CommId
        {
            get
            {
                // All three must be present before the controller's id map is consulted; otherwise
                // the column shows "-".
                if ((base.WrappedItem.ModuleOrigin != null) && (Controller != null) && (base.WrappedItem.Variable != null))
                {
                    uint result;
                    // The key comes from the model's GetIdKey, and a key that is absent from the
                    // map also shows as "-".
                    if (!CompilationProperties.PersistentVariableIdMapProperty.Get(Controller).TryGetValue(base.WrappedItem.GetIdKey(), out result))
                    {
                        return "-";
                    }
                    return result.ToString();
                }
                return "-";
            }
        }

        public string VmUid
        {
            get
            {
                ProgramPartSection section;
                // Uses the same three preconditions as CommId, but the key comes from
                // GetSectionMapKey and is looked up in the section map.
                if (((base.WrappedItem.ModuleOrigin != null) && (Controller != null)) && ((base.WrappedItem.Variable != null) && CompilationProperties.SectionMapProperty.Get(Controller).TryGetValue(base.WrappedItem.GetSectionMapKey(), out section)))
                {
                    return section.UID.ToString();
                }
                return "-";
            }
        }

        public VariableFlagsView(VariableModel model, Item controller)
            : base("flagsview", model)
        {
            Controller = controller;
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            // CommId is raised on every wrapped change, whatever the property name, since it
            // depends on the model's state.
            base.RaisePropertyChanged("CommId");
        }
    }
}
