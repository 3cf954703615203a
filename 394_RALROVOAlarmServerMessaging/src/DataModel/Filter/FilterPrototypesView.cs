/*
 * Supplies one template instance of each of six filter kinds for a picker; FilterChainView's add
 * command copies only a template's type, so settings made on these shared instances are not
 * carried over.
 */
using System.Collections.Generic;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterPrototypesView : 
        RALROVO.DataModel.ViewModelBase
    {
        /// <summary>
        /// The templates have no Document or Inputs set.
        /// </summary>
        private IConfigurationViewFilter[] m_Prototypes ={new FilterById(),
                                                             new FilterByType(),
                                                             new FilterBySendType(),
                                                             new FilterByError(), 
                                                             new FilterByReference(), 
                                                             new FilterByRecipient()};
        public IEnumerable<IConfigurationViewFilter> Items
        {
            get { return m_Prototypes; }
        }
    }
}
