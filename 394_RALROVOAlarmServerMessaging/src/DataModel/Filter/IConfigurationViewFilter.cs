using System.Collections.Generic;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    /// <summary>
    /// The main filtering interface.
    /// </summary>
    public interface IConfigurationViewFilter
    {
        /// <summary>
        /// Main configuration view model instance
        /// </summary>
        ConfigurationModel Document { get; set; }

        /// <summary>
        /// Input data for filter.
        /// </summary>
        IEnumerable<NodeDataModel> Inputs { get; set; }

        /// <summary>
        /// Output collection after filtering is done.
        /// </summary>
        IEnumerable<NodeDataModel> Outputs { get; }
    }
}
