namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Folder node of the solution tree (a project's references, put first among the project's children).
    /// Which items it lists shows in no caller: its declared shape only, no children.
    /// </summary>
    public class ProjectReferencesView : SolutionItemView
    {
        public ProjectReferencesView(Item item) : base(item, x => new object[0])
        {
        }

        public override string AutomationId { get { return "ProjectReferencesView"; } }
    }
}
