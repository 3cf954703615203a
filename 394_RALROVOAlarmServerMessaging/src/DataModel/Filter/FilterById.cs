/*
 * Filter stage that keeps reactions, channels and bindings whose Id matches FilteredId under the
 * chosen StringComparisonKind. The result is grouped by kind: reactions first, then channels, then
 * bindings, each in input order. Nodes of any other kind are dropped. PossibleValues lists the
 * comparison kinds for a selection control.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterById : 
        IConfigurationViewFilter
    {
        #region IHaveVisibleIdentifier Members

        public string VisibleIdent
        {
            get { return RALROVO.AlarmServer.Messaging.DataModel.Resources.ControlResources.FilterId; }
        }

        #endregion

        private string m_FilteredId = string.Empty;
        public string FilteredId
        {
            get 
            {
                return m_FilteredId; 
            }
            set
            {
                m_FilteredId = value;
            }
        }

        private StringComparisonKind m_ComparisonKind;
        public StringComparisonKind ComparisonKind
        {
            get { return m_ComparisonKind; }
            set 
            { 
                m_ComparisonKind = value; 
            }
        }

        public System.Collections.IEnumerable PossibleValues
        {
            get{ return Enum.GetValues(typeof(StringComparisonKind));}
        }

        #region IFilteringViewModel Members

        public ConfigurationModel Document { get; set; }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Inputs { get; set; }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Outputs
        {
            get 
            {
                // ComparisonKind is captured when Outputs is read, but FilteredId is read inside
                // each lambda during enumeration, so later edits to FilteredId affect sequences
                // already returned.
                StringEqualityComparer cmp = new StringEqualityComparer() { ComparisonKind = this.ComparisonKind };

                // Every SendReactionModel passes whatever its Id, so this filter never removes
                // send reactions.
                var reactions =
                    this.Inputs.OfType<ReactionModel>().Where(
                        x => cmp.Equals(x.Id, this.FilteredId) ||
                            x is SendReactionModel).Cast<RALROVO.DataModel.NodeDataModel>();

                var channels =
                    this.Inputs.OfType<ChannelBaseModel>().Where(
                        x => cmp.Equals(x.Id, this.FilteredId)).Cast<RALROVO.DataModel.NodeDataModel>();

                var bindings =
                    this.Inputs.OfType<BindingModel>().Where(
                        x => cmp.Equals(x.Id, this.FilteredId)).Cast<RALROVO.DataModel.NodeDataModel>();

                // Concatenation is lazy, and enumerating the result walks Inputs three times, once
                // per group.
                return reactions.Concat(channels).Concat(bindings);
                
            }
        }

        #endregion

        public override string ToString()
        {
            return "FilterByID";
        }


    }
}
