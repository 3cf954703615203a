namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Tree node of a device (under its channel's node); its
    /// callers use only the base's members (written from its callers).
    /// </summary>
    public class SolutionDeviceView : SolutionItemView
    {
        public SolutionDeviceView(Item item) : base(item)
        {
        }

        public override string AutomationId { get { return "SolutionDeviceView"; } }
    }
}
