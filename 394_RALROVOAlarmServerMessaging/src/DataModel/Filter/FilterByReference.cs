/*
 * Filter stage that keeps bindings and reaction references tied to one chosen reaction, or passes
 * everything when no reaction is chosen. PossibleValues collects the document's reactions through
 * ReactionsVisitor so the user can pick one. The predicate recurses from a binding into its
 * successors and accepts a reaction reference whose target is Reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterByReference : IConfigurationViewFilter
    {
        #region IHaveVisibleIdentifier Members

        public string VisibleIdent
        {
            get { return RALROVO.AlarmServer.Messaging.DataModel.Resources.ControlResources.FilterReference; }
        }

        #endregion

        public RALROVO.DataModel.NodeDataModel Reference { get; set; }

        public System.Collections.IEnumerable PossibleValues
        {
            get
            {
                // Needs Document set before this is read; Collect runs before GetReactions on
                // every read, so the list is rebuilt each time.
                if (this.Document.Document != null)
                {
                    RALROVO.AlarmServer.Messaging.DataModel.VisitorActions.ReactionsVisitor.Collect(this.Document.Document);
                    return RALROVO.AlarmServer.Messaging.DataModel.VisitorActions.ReactionsVisitor.GetReactions(this.Document.Document);
                }
                return Enumerable.Empty<object>();
            }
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
                // pred is declared null first so that the lambda can call itself on a binding's
                // successors.
                Func<NodeDataModel, bool> pred =
                    null; pred = (x) =>
                    {
                        // With no Reference set, every input passes unfiltered.
                        if (this.Reference != null)
                        {
                            if (x is BindingModel)
                            {
                                if (x.Successors.Where(succ => pred(succ)).Any())
                                {
                                    return true;
                                }
                            }
                            else if (x is ReactionReferenceModel)
                            {
                                // A reference passes only when its target equals the selected
                                // reaction under ==.
                                if (((ReactionReferenceModel)x).Reference == this.Reference)
                                {
                                    return true;
                                }
                            }
                            // While a Reference is set, every other node type is dropped,
                            // including reactions themselves.
                            return false;
                        }
                        return true;
                    };
                return this.Inputs.Where(pred);
            }
        }

        #endregion

        public override string ToString()
        {
            return "FilterByRef";
        }

    }
}
