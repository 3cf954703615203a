using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// The properties of a project item, written from their callers: whether it is a library or the
    /// executable project (a library's declarations carry a version in their namespace), and the
    /// language its new code units are written in (one of <see cref="CodeUnitLanguageManager.LanguageTypes"/>).
    /// </summary>
    public static class ProjectProperties
    {
        [ItemDefinition, Definition(FragmentDefinitions.PROJECT)]
        public static readonly SimplePropertyDefinition<ProjectKind> ProjectKind =
            PropertyDefinitions.DefineSimple<ProjectKind>(nameof(ProjectProperties) + ".ProjectKind", ProjectModel.ProjectKind.Library, flags: PropertyFlags.Normal);

        [ItemDefinition, Definition(FragmentDefinitions.PROJECT)]
        public static readonly SimplePropertyDefinition<string> DefaultImplementationLanguage =
            PropertyDefinitions.DefineSimple<string>(nameof(ProjectProperties) + ".DefaultImplementationLanguage", null, flags: PropertyFlags.Normal);
    }
}
