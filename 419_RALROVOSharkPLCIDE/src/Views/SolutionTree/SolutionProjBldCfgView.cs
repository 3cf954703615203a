/*
 * Defines the solution tree view for a project build configuration item. The view starts hidden
 * and never has children, because its child factory always returns an empty array.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;

	// View for solution projects configuration view
	public class SolutionProjBldCfgView : SolutionItemView
	{
        #region SolutionItemView Overrides

        public override string AutomationId { get { return "SolutionProjBldCfgView"; } }

        #endregion

        public SolutionProjBldCfgView(Item item) : base(item, (x) => { return new object[] { }; })
        {
            IsVisible = false;
        }
  
        };
}
