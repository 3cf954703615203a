/*
 * Keeps the input nodes that are a send reaction of the selected Type, or that reach one through
 * their successors; PossibleValues offers every SendKind to choose Type from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterBySendType : IConfigurationViewFilter
    {
        #region Implementation of IConfigurationViewFilter

        public string VisibleIdent
        {
            get { return Resources.ControlResources.FilterType; }
        }

        public SendKind Type { get; set; }

        public IEnumerable PossibleValues
        {
            get { return Enum.GetValues(typeof(SendKind)); }
        }

        public ConfigurationModel Document { get; set; }

        public IEnumerable<NodeDataModel> Inputs { get; set; }

        public IEnumerable<NodeDataModel> Outputs
        {
            get
            {
                // The delegate is declared as null first so its own body can call pred recursively
                // on successors.
                Func<NodeDataModel, bool> pred = null;
                pred = delegate(NodeDataModel x)
                           {
                               // A send node of another kind fails and its successors are not
                               // checked; a non-send node passes if any successor chain ends in a
                               // matching send reaction.
                               return ((!(x is SendReactionModel) && x.Successors.Where(succ => pred(succ)).Any()) ||
                                       ((x is SendReactionModel) && ((SendReactionModel)x).SendKind == Type));
                           };

                return Inputs.Where(pred);
            }
        }

        #endregion

        public override string ToString()
        {
            return "FilterByKind";
        }
    }
}
