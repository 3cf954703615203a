/*
 * Wraps one serial port name as a selectable list item. On construction it gets its own lookup
 * from the global lookup manager and registers itself there under "ISelectable". Selecting the
 * item attaches that lookup as a child of the lookup for the nearest enclosing
 * SerialPortsListView, and deselecting detaches it again. Editability is not stored here but read
 * from that ancestor list.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.SerialScanner
{
    internal sealed class SerialPortView : ModelViewModel<string>, IChild<object>
    {
        #region Private Members

        private LookupBase m_Lookup;


        private bool m_IsEnabled;

        #endregion

        #region Public Properties

        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set { ChangeProperty(ref m_IsEnabled, value); }
        }


        #endregion

        /// <summary>
        /// The display name is the wrapped port name, for example "COM3".
        /// </summary>
        public string Name => WrappedItem;
        /// <summary>
        /// Read from the ancestor list on every access; false when no SerialPortsListView is found
        /// above this item.
        /// </summary>
        public bool IsEditable => (this as IChild<object>).GetPredecessor<SerialPortsListView>()?.IsEditable ?? false;

        public SerialPortView(string portName) : base("", portName)
        {
            ParentInfo = new ParentInfo();
            m_Lookup = GlobalContext.LookupManager.GetLookup(this);
            m_Lookup.SetValue("ISelectable", this);
            ContextsList.Add(this);
        }

        #region Overrides of ModelBase

        /// <summary>
        /// Does nothing when there is no own lookup, no SerialPortsListView ancestor, or no lookup
        /// for that ancestor.
        /// </summary>
        protected override void OnSelected()
        {
            var lookup = m_Lookup;
            if (lookup == null) return;
            var parentRoot = (this as IChild<object>).GetPredecessor<SerialPortsListView>();
            if (parentRoot != null) GlobalContext.LookupManager.GetLookup(parentRoot)?.AddChild(lookup);
        }

        /// <summary>
        /// Undoes OnSelected by removing the same lookup from the ancestor list's lookup.
        /// </summary>
        protected override void OnDeselected()
        {
            var lookup = m_Lookup;
            if (lookup == null) return;
            var parentRoot = (this as IChild<object>).GetPredecessor<SerialPortsListView>();
            if (parentRoot != null) GlobalContext.LookupManager.GetLookup(parentRoot)?.RemoveChild(lookup);
        }

        #endregion

        #region Implementation of IChild<out IParent>

        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion
    }
}
