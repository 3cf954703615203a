using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// (written from its callers, 283's global variable dialog and 240's autogen settings): the selectors
    /// of a new global variable's type (every type the type manager knows) and of the project it goes into (any
    /// project; an executable one for simple mode's generated variables).
    /// </summary>
    public static partial class SelectorViewFactory
    {
        public static ISelectorView<LibraryElementView> TypeViewSelector => LibraryElementViewSelector(() => TypeManager.Current.Types.Cast<LibraryElement>());

        public static ISelectorView<ApplicationModel.Infrastructure.Document.Item> ProjectSelector => new ItemSelectorView(x => x.IsItem("project"));

        public static ISelectorView<ApplicationModel.Infrastructure.Document.Item> ExecutableProjectSelector
            => new ItemSelectorView(x => x.IsItem("project") && Definitions.ProjectModel.ProjectProperties.ProjectKind.Get(x) == Definitions.ProjectModel.ProjectKind.Executable);
    }
}
