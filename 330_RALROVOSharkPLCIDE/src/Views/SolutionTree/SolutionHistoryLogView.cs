using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    /// <summary>
    /// A history log's node in the solution explorer (registered by the module as the "historylog"
    /// item's default view; never came): the log's item view, its probes not shown as children.
    /// </summary>
    public class SolutionHistoryLogView : SolutionItemView
    {
        public override string AutomationId { get { return "SolutionHistoryLogView"; } }

        public SolutionHistoryLogView(Item item) : base(item, x => new object[0])
        {
        }
    }
}
