/*
 * A watch row for a variable that remembers the PLC it targets through an ItemReference and shows
 * that PLC's name. When the PLC's Name property changes, it raises TargetPLCName again. It can
 * delete itself, together with its visible children, only while its parent is a Watch. Its lookup
 * is created lazily and seeded with the model and the row for selection.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class WatchVariableView : VariableView, IDeletable
    {
        private IDisposable m_PropertyChangedSubscription;
        private ItemReference m_TargetPlc;
        internal override LookupBase Lookup
        {
            get
            {
                var lookup = m_Lookup;
                if (lookup == null)
                {
                    lookup = GlobalContext.LookupManager.GetLookup(this, true);
                    // CompareExchange installs the new lookup only if the field is still null, so
                    // two threads racing here end up sharing one lookup.
                    var origLookup = Interlocked.CompareExchange(ref m_Lookup, lookup, null);

                    // Only the thread that installed the lookup seeds "ISelectable" with the model
                    // and this row; a losing thread uses the lookup already stored.
                    if (origLookup == null)
                        lookup.SetValue("ISelectable", new object[] { this.WrappedItem, this });
                    else
                        lookup = origLookup;
                }
                return lookup;
            }
        }

        public ItemReference TargetPlc
        {
            get
            {
                return m_TargetPlc;
            }
            set
            {
                // DoPropertyChange stores the reference and raises "TargetPlc".
                DoPropertyChange(ref m_TargetPlc, "TargetPlc", value);
            }
        }

        public string TargetPLCName
        {
            get
            {
                // This is null when no PLC reference is held.
                return m_TargetPlc?.GetName();
            }
        }

        public WatchVariableView(VariableModel model, Item targetPlc)
            : base(model)
        {
            TargetPlc = targetPlc.GetRefSafe();
            // The subscription listens only for the PLC's Name property and is released in
            // Dispose.
            m_PropertyChangedSubscription = NotifyPropertyChangedHelper.OnPropertyChanged(targetPlc, TargetPlcPropertyChanged, ItemProperties.NameProperty.Name);
        }

        public void Delete()
        {
            // When the parent is not a Watch, null is passed; CanDelete reports that case as not
            // deletable.
            RemoveSelfAndVisibleChildren(Parent as Watch);
        }

        public bool CanDelete()
        {
            return Parent is Watch;
        }

        public override void Dispose()
        {
            base.Dispose();

            if (m_PropertyChangedSubscription != null)
                m_PropertyChangedSubscription.Dispose();
        }

        private void TargetPlcPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // TargetPLCName is derived from the referenced PLC, so its change has to be raised by
            // hand.
            RaisePropertyChanged("TargetPLCName");
        }
    }
}
