/*
 * Filter stage that replaces its inputs with their direct successors: every input contributes all
 * nodes in its Successors, in input order, and the inputs themselves are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    class ExtractTreeChildren : IConfigurationViewFilter
    {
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
                // Goes one level deep only; a node that is a successor of two inputs appears
                // twice, and Inputs must be set before Outputs is read.
                return this.Inputs.SelectMany( i => i.Successors, (i, j) => j);
            }
        }

        public ConfigurationModel Document
        {
            get;
            set;
        }

        #endregion
    }
}
