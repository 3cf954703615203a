namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Folder node of the solution tree (the solution's library projects; the menus test for it).
    /// Which items it lists shows in no caller: its declared shape only, no children.
    /// </summary>
    public class LibraryProjectsView : SolutionItemView
    {
        public LibraryProjectsView(Item item) : base(item, x => new object[0])
        {
        }

        public override string AutomationId { get { return "LibraryProjectsView"; } }
    }
}
