/*
 * Checks every node of a configuration model and records problems on each node's "defaultview"
 * ViewBase, also listing failing nodes in the document's ErrorNodes. A pass only proceeds when the
 * document's TransactionId differs from the one this instance saw last, and ErrorNodes is cleared
 * then. Each visited node has its old errors cleared before the validations declared for its type
 * run; bindings and sequential reactions also get "child has error" when a successor's view holds
 * errors. Leaving the configuration raises PropertyChanged so attached views can refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using RALROVO.Core.VisitorPattern;
using RALROVO.DataModel.Validation;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.WrapperViews;
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
    using RALROVO.Core.Extensions;
    using RALROVO.DataModel;

    /// <summary>
    /// Visitor on the model that checks consistency.
    /// </summary>
    public class ValidationVisitor: VisitorBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Validations per node type, cached so the attribute lookup runs once per type; a null
        /// lookup is cached as well and read as empty.
        /// </summary>
        private Dictionary<System.Type, IEnumerable<IPropertyValidation>> m_Validations =
            new Dictionary<System.Type, IEnumerable<IPropertyValidation>>();

        public ValidationVisitor()
            : base(true)
        {
        }

        /// <summary>
        /// Errors are recorded only for nodes whose default view is a ViewBase; o must be a
        /// NodeDataModel with a ConfigurationDocument context. The Contains check lists a node once
        /// in ErrorNodes even when it has several errors.
        /// </summary>
        private void AddErrorFor(object o, string error)
        {
            if(ViewsManager.CurrentManager.GetNamedViewFor("defaultview", o) is ViewBase)
            {
                var vb = ViewsManager.CurrentManager.GetNamedViewFor("defaultview", o) as ViewBase;
                vb.ErrorSet.Add(error);
                NodeDataModel n = (NodeDataModel)o;
                if (((ConfigurationDocument)n.Context).ErrorNodes.Contains(n) == false)
                {
                    ((ConfigurationDocument)n.Context).ErrorNodes.Add(n);
                }
            }
            
        }

        private void ClearErrorOn(object o)
        {
            if (ViewsManager.CurrentManager.GetNamedViewFor("defaultview", o) is ViewBase)
            {
                ((ViewBase)(ViewsManager.CurrentManager.GetNamedViewFor("defaultview", o))).ErrorSet.Clear();
            }
        }

        private bool HasErrors(object o)
        {
            bool hasError = false;

            if (ViewsManager.CurrentManager.GetNamedViewFor("defaultview", o) is ViewBase)
            {
                ViewBase vb = ViewsManager.CurrentManager.GetNamedViewFor("defaultview", o) as ViewBase;
                hasError = (vb.ErrorSet.Count > 0);
            }

            return hasError;
        }

        private void Validate(NodeDataModel o)
        {
            if (o is ISuppressValidation && ((ISuppressValidation)o).SuppressValidation == true)
                return;

            foreach (IPropertyValidation pv in GetValidation(o.GetType()))
            {
                // Zero means valid; any other value is turned into a message by the same
                // validation.
                int vm = pv.Validate(o);
                if (vm != 0)
                {
                    AddErrorFor(o, pv.GetErrorInfo(vm));
                }
            }
        }

        IEnumerable<IPropertyValidation> GetValidation(System.Type t)
        {
            IEnumerable<IPropertyValidation> v;
            if (m_Validations.TryGetValue(t, out v) == false)
            {
                v = PropertyValidationAttribute.GetValidationFor(t);
                m_Validations[t] = v;
            }
            if (v != null)
            {
                return v;
            }

            return Enumerable.Empty<IPropertyValidation>();
        }

        private void InformAttachedViews()
        {
            var h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs("ValidationVisitor"));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public void OnVisited(NodeDataModel item)
        {
            ClearErrorOn(item);
            Validate(item);
        }


        public void OnVisited(BindingModel item)
        {
            ClearErrorOn(item);
            // Uses the successors' error lists as they stand, so the result depends on those
            // successors having been validated earlier in this pass; one message is added per
            // failing successor.
            foreach (NodeDataModel reaction in item.Successors)
            {
                if (HasErrors(reaction))
                {
                    AddErrorFor(item, "child has error");
                }         
            }
            
            Validate(item);
        }

        /// <summary>
        /// A binding without predecessors is not entered, like reactions below.
        /// </summary>
        public bool OnVisiting(BindingModel item)
        {

            return (item.Predecessors.Count > 0);
        }

        public void OnVisited(SequentialReactionModel item)
        {
            ClearErrorOn(item);

            foreach (NodeDataModel reaction in item.Successors)
            {
                if (HasErrors(reaction))
                {
                    AddErrorFor(item, "child has error");
                }
            }
            if (item.SuccessorsCount == 0)
            {
                AddErrorFor(item, "there are no associated reactions with the sequential reaction");
            }
            Validate(item);
        }

        public bool OnVisiting(ReactionModel item)
        {
            return (item.Predecessors.Count > 0);
        }

        /// <summary>
        /// Starts at 0, so a document whose TransactionId is still 0 is skipped on the first run.
        /// </summary>
        long m_LastChangeID = 0;
        public bool OnVisiting(ConfigurationModel item)
        {
            // Example: after a pass at TransactionId 7, another run at 7 returns false and
            // validates nothing; at 8, ErrorNodes is cleared, 8 is recorded and the walk goes on.
            // Without a context the result is false.
            long tri = (item.Context != null) ? ((ConfigurationDocument)item.Context).TransactionId : 0;
            if (item.Context != null && tri != m_LastChangeID)
            {
                m_LastChangeID = tri;
                ((ConfigurationDocument)item.Context).ErrorNodes.Clear();
                return true;
            }
            return false;
        }

        public void OnVisited(ConfigurationModel item)
        {
            if (item.Context != null)
            {

                InformAttachedViews();
            }
        }
    }
}
