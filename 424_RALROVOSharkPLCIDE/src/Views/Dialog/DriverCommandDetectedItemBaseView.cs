/*
 * Wraps a DriverCommandDetectedItem so a dialog can bind to its import flag and prototype choice.
 * Both setters write through to the wrapped item. The constructor immediately fills compatible
 * prototypes using release-status prototypes only. FillCompatiblePrototypes refills the wrapped
 * item's list, rebuilds the prototype views, restores the selection and then clears Import if
 * nothing is compatible. That order lets CanBeImported and the selection see the new list before
 * Import is re-checked.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DriverCommandDetectedItemBaseView<T> : ViewModelBase<T> where T : DriverCommandDetectedItem
    {
        private bool m_Import;
        public bool Import
        {
            get { return m_Import; }
            set
            {
                // Import is forced to false unless a compatible prototype exists. The same coerced
                // value goes to the change-notifying field and to the wrapped item.
                DoPropertyChange(ref m_Import, nameof(Import), value && CanBeImported);
                WrappedItem.Import = value && CanBeImported;
            }
        }

        public bool CanBeImported
        {
            get { return WrappedItem.CompatiblePrototypes.Any(); }
        }

        private IEnumerable<CommissioningCompatiblePrototypeView> m_CompatiblePrototypesView;
        
        public IEnumerable<CommissioningCompatiblePrototypeView> CompatiblePrototypes
        {
            get { return m_CompatiblePrototypesView; }
        }

        private CommissioningCompatiblePrototypeView m_SelectedPrototype = null;

        public CommissioningCompatiblePrototypeView SelectedPrototype
        {
            get { return m_SelectedPrototype; }
            set
            {
                m_SelectedPrototype = value;
                WrappedItem.SelectedPrototype = m_SelectedPrototype?.WrappedItem;
                RaisePropertyChanged(nameof(SelectedPrototype));
            }
        }

        public DriverCommandDetectedItemBaseView(T wrappedItem) 
            : base(wrappedItem)
        {
            FillCompatiblePrototypes(true);
        }

        public void FillCompatiblePrototypes(bool useOnlyReleaseStatus)
        {
            if (WrappedItem != null)
            {
                WrappedItem.FillCompatiblePrototypes(useOnlyReleaseStatus);
                // ToArray builds the view objects once, so bindings and the selection lookup below
                // see the same instances each time.
                m_CompatiblePrototypesView = WrappedItem.CompatiblePrototypes.Select(x => new CommissioningCompatiblePrototypeView(x)).ToArray();
                RaisePropertyChanged(nameof(CompatiblePrototypes));
                // Selects the view whose item matches the wrapped item's selection, which defaults
                // to its last compatible prototype. If the old choice is missing from the new
                // list, the view selection becomes null and the setter also clears it on the
                // wrapped item.
                SelectedPrototype = m_CompatiblePrototypesView.FirstOrDefault(x => x.WrappedItem == WrappedItem.SelectedPrototype);
                RaisePropertyChanged(nameof(CanBeImported));
                // Runs after the list is rebuilt so that an Import left over from an earlier list
                // is turned off once nothing is compatible.
                if (!CanBeImported) Import = false;
            }
        }
    }
}
