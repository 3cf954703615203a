/*
 * Filter stage that keeps input nodes of one broad kind chosen from DataModelType, by testing for
 * the binding, channel or reaction base class. PossibleValues lists the enum values for a
 * selection control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterByType : 
        IConfigurationViewFilter
    {
        #region IHaveVisibleIdentifier Members

        public string VisibleIdent
        {
            get { return RALROVO.AlarmServer.Messaging.DataModel.Resources.ControlResources.FilterType; }
        }

        #endregion

        /// <summary>
        /// Read inside the predicate at enumeration time, so changing it also changes the results
        /// of sequences that Outputs has already returned.
        /// </summary>
        public DataModelType Type { get; set; }

        public System.Collections.IEnumerable PossibleValues
        {
            get{ return Enum.GetValues(typeof(DataModelType));}
        }
        #region IFilteringViewModel Members

        public ConfigurationModel Document { get; set; }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Inputs { get; set; }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Outputs
        {
            get 
            {
                Func<NodeDataModel, bool>
                    pred = (x) =>
                        {
                            bool result = false;
                            // Any Type value other than Binding, Channel or Reaction leaves result
                            // false and filters out every node.
                            switch (this.Type)
                            {
                                case DataModelType.Binding:
                                    result = x is BindingModel;
                                    break;
                                case DataModelType.Channel:
                                    result = x is ChannelBaseModel;
                                    break;
                                case DataModelType.Reaction:
                                    // The is-checks also accept subclasses, so every node derived
                                    // from ReactionModel counts as a reaction.
                                    result = x is ReactionModel;
                                    break;
                            }
                            return result;
                        };
                return this.Inputs.Where(pred);                
            }
        }

        #endregion

        public override string ToString()
        {
            return "FilterByType";
        }
    }
}
