using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    public static partial class SolutionRules
    {
        /// <summary>
        /// (369): the name a new FBD box is offered, the called block's or the field type's own name
        /// (the editor then makes it unique among the diagram's names).
        /// </summary>
        public static string SuggestNameFrom(DeferredReference reference)
        {
            return reference?.GetNameIdentifier()?.Value ?? string.Empty;
        }

        /// <summary>
        /// (369): whether something that is no item of the tree (a diagram's box) may take the name: a
        /// valid, non-empty name; the reason is told to the user when not. An item is checked as above.
        /// </summary>
        public static bool ValidateRenameDialog(object target, string name)
        {
            if (target is Item item)
                return ValidateRenameDialog(item, name);
            var result = ValidateName(null, name);
            if (!result.Item1)
                System.Windows.MessageBox.Show(result.Item2, GT._("Rename"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return result.Item1;
        }
    }
}
