using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Written from its caller (340's RecompilationManager, which asks whether the command
    /// being run is a compile command): a command is in a category when the category is among the
    /// command's metadata categories (MetadataBaseProperties.CommandCategories, which the modules'
    /// command metadata set, e.g. BuildCommandsCategory.SetCompile). No command is in no category.
    /// </summary>
    public static class CommandCategoryExtensions
    {
        public static bool IsInCategory(this RoutedCommand command, string category)
        {
            return command != null && (MetadataBaseProperties.CommandCategories.Get(command) ?? Enumerable.Empty<string>()).Contains(category);
        }
    }
}
