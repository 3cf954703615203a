/*
 * Defines the one build command category key and a single-element array of it, which
 * BuildCommandsMetadata passes as the CommandCategories value when it tags each build and deploy
 * command.
 */
using System.Windows;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Model.Query;
using RALROVO.ApplicationModel.Infrastructure.Utility;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.Core.Threading;
using RALROVO.SharkPLC.IDE.Definitions.Dependencies;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Dialogs;
using RALROVO.SharkPLC.IDE.Definitions.Document;
using RALROVO.SharkPLC.IDE.Definitions.Document.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Menus;
using RALROVO.SharkPLC.IDE.Definitions.Notifications;
using RALROVO.SharkPLC.IDE.Definitions.Solution;
using RALROVO.SharkPLC.IDE.Definitions.Solution.Device;
using RALROVO.SharkPLC.IDE.Definitions.Solution.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Documents.Devices.Dialogs;


namespace RALROVO.SharkPLC.IDE.Definitions.Commands {
  public static class BuildCommandsCategory {
    /// <summary>
    /// Because the value is built with nameof, it reads BuildCommandsCategory.Compile; renaming
    /// this class or field changes the key text that any category lookup compares against.
    /// </summary>
    public const string Compile = nameof(BuildCommandsCategory) + "." + nameof(Compile);
    public static readonly string[] SetCompile = { Compile };
  }
}
