namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Tree node of a module reference (its metadata gives the project- and library-reference icons); its
    /// callers use only the base's members (written from its callers).
    /// </summary>
    public class ModuleReferenceView : SolutionItemView
    {
        public ModuleReferenceView(Item item) : base(item)
        {
        }

        public override string AutomationId { get { return "ModuleReferenceView"; } }
    }
}
