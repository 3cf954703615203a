using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    /// <summary>
    /// Written from its callers (419's saved-values load, 283's initial-value refactoring,
    /// 371's variable retrieval; all post it to the UI context before values are bound or read).
    /// </summary>
    public static class ValueHelpers
    {
        /// <summary>
        /// A runtime value read as a bool (419's variable view: EN false = manual mode); a missing or
        /// non-bool value reads false, as the commissioning value helpers (312) read it. Read only.
        /// </summary>
        public static readonly PropertyDefinitionBase<bool> BoolProperty = new TemporaryPropertyDefinition<bool, ICommunicationValueSegment>(
            "Temporary.Runtime.BoolValue", x => x.Value?.Data is true, (x, value) => { });

        /// <summary>
        /// Builds every child of the variable, all the way down: an array's elements that still
        /// stand as a segment are built (the variable manager builds a segment a chunk at a time,
        /// so until no segment is left or one builds no further), then each child's own children.
        /// </summary>
        public static void ExpandAllChildren(this VariableModel variable)
        {
            for (;;)
            {
                var segment = variable.Children.FirstOrDefault(c => c.Role is VariableModel.ArraySegmentRole);
                if (segment == null)
                    break;
                var start = ((VariableModel.ArraySegmentRole)segment.Role).StartIndex;
                var count = variable.Count;
                if (!VariableManager.Current.TryExpand(segment))
                    break;
                var next = variable.Children.FirstOrDefault(c => c.Role is VariableModel.ArraySegmentRole);
                if (next == segment && ((VariableModel.ArraySegmentRole)next.Role).StartIndex == start && variable.Count == count)
                    break;
            }

            foreach (var child in variable.Children.ToArray())
                child.ExpandAllChildren();
        }
    }
}
