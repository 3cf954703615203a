/*
 * A solution tree node for HMI resource directories that adds nothing to the base view.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    public class HmiResourcesDirectoryItemView : SolutionItemView
    {
        public HmiResourcesDirectoryItemView (RALROVO.ApplicationModel.Infrastructure.Document.Item item) : base (item)
        {
        }
    }
}
