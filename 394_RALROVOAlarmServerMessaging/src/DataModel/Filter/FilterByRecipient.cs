/*
 * Filter stage that keeps nodes leading to a send reaction with a matching recipient. Each
 * recipient GUID is turned into a name through the domain server configuration when one is
 * available, or else into its string form. That text is compared with FilterString under the
 * chosen StringComparisonKind. A recursive predicate descends from bindings and sequential
 * reactions into their successors and follows reaction references to their target. A top-level
 * input therefore passes if any send reaction beneath it matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterByRecipient : 
        IConfigurationViewFilter
    {
        public string VisibleIdent
        {
            get { return RALROVO.AlarmServer.Messaging.DataModel.Resources.ControlResources.FilterRecipient; }
        }

        private string m_FilterString = string.Empty;
        public string FilterString
        {
            get
            {
                return m_FilterString;
            }
            set
            {
                m_FilterString = value;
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
            get { return Enum.GetValues(typeof(StringComparisonKind)); }
        }

        #region IFilteringViewModel Members

        public ConfigurationModel Document
        {
            get;
            set;
        }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Inputs
        {
            get;
            set;
        }

        public IEnumerable<RALROVO.DataModel.NodeDataModel> Outputs
        {
            get 
            {
                var cmp = new StringEqualityComparer() { ComparisonKind = this.ComparisonKind };
                // Default mapping, used when no document or domain configuration is available: the
                // GUID's own string form.
                Func<Guid, string> ugMap = (guid) => { return guid.ToString(); };
                if (this.Document != null && this.Document.Document.DomainServerConfiguration != null)
                {
                    RALROVO.AlarmServer.DataModel.Data.DomainServerConfiguration domain = this.Document.Document.DomainServerConfiguration;
                    // A GUID with no entity falls back to its string form, so it can still be
                    // matched by typing the GUID; a found entity is looked up twice.
                    ugMap = guid => domain.GetEntity(guid) != null ? domain.GetEntity(guid).Name : guid.ToString();
                }

                // pred is declared null first and then assigned, so that the lambda can call
                // itself through the variable.
                Func<NodeDataModel, bool> pred = 
                    null; pred = (x) =>
                    {
                        if (x is SendReactionModel)
                        {
                            // Passes if any recipient's text matches; with NotContains or
                            // NotEquals this means at least one recipient fails the pattern, not
                            // that every recipient does.
                            if (((SendReactionModel)x).GOURecipient.Any
                                    (guid => cmp.Equals(ugMap(guid), this.FilterString)))
                            {
                                return true;
                            }
                        }
                        else if (x is BindingModel)
                        {
                            // A binding passes if any successor passes; Any stops at the first
                            // hit.
                            if (x.Successors.Where(succ => pred(succ)).Any())
                            {
                                return true;
                            }
                        }
                        else if (x is SequentialReactionModel)
                        {
                            if (x.Successors.Where(succ => pred(succ)).Any())
                            {
                                return true;
                            }
                        }
                        else if (x is ReactionReferenceModel)
                        {
                            // A reference is judged by the node it points to.
                            if (pred(((ReactionReferenceModel)x).Reference))
                            {
                                return true;
                            }
                        }                        
                        // Any other node type is rejected, and so is a send reaction with no
                        // matching recipient.
                        return false; 
                    };
                // Only Inputs are filtered; successors are examined but never emitted.
                return this.Inputs.Where(pred);
            }
        }
        #endregion

        public override string ToString()
        {
            return "Filter by recipient";
        }
    }
}
