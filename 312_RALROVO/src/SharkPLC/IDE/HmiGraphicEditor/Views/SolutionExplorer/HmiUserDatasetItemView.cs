/*
 * Shows an HMI user dataset item in the solution tree, adding the ".dataset" postfix to its
 * displayed name.
 */
namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.SolutionExplorer
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Views.SolutionTree;

    public sealed class HmiUserDatasetItemView : SolutionItemView
    {
        public HmiUserDatasetItemView(Item item)
            : base(item)
        {
        }

        public override string NamePostfix { get { return ".dataset"; } }
    }
}
