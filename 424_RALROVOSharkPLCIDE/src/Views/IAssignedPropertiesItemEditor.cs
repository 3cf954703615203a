/*
 * Editor holding target sources and assignable properties that creates new Parameters; both arrays
 * can be replaced whole through their setters.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public interface IAssignedPropertiesItemEditor
    {
        object[] TargetSource { get; set; }

        PrototypeAssignableProperty[] Targets { get; set; }

        Parameters CreateNewParameters();
    }
}
