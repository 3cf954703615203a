/*
 * Filter stage that passes through only those input nodes whose "defaultview" view reports at
 * least one error, and supplies a resource label for display.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;
using RALROVO.DataModel.WrapperViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterByError : 
        IConfigurationViewFilter
    {
        #region IHaveVisibleIdentifier Members

        public string VisibleIdent
        {
            get { return RALROVO.AlarmServer.Messaging.DataModel.Resources.ControlResources.FilterError; }
        }

        #endregion

        #region IFilteringViewModel Members

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Inputs
        {
            get;
            set;
        }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Outputs
        {
            get 
            {
                return
                        this.Inputs.Where(x =>
                            {
                                // The lookup runs for each node at enumeration time, so the result
                                // reflects the error sets as they are when Outputs is iterated.
                                ViewBase view = ViewsManager.CurrentManager.GetNamedViewFor("defaultview", x) as ViewBase;
                                // A node without such a view counts as error-free and is dropped.
                                return view != null && view.ErrorSet.Count > 0;
                            }).Cast<NodeDataModel>();
            }
        }

        public ConfigurationModel Document { get; set; }

        #endregion

        public override string ToString()
        {
            return "FilterByError";
        }        
    }
}
