/*
 * Filter stage that passes its inputs through unchanged and in their original order.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    class NopFilter :
        IConfigurationViewFilter
    {
        #region IFilteringViewModel Members

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Inputs
        {
            get;set;
        }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Outputs
        {
            get 
            {
                // Select wraps Inputs, so callers get a lazy sequence rather than the Inputs
                // object itself and cannot cast it back to modify the source.
                return this.Inputs.Select(x => x);
            }
        }

        #endregion

        #region IConfigurationViewModel Members

        public ConfigurationModel Document
        {
            get;
            set;
        }

        #endregion
    }
}
