using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    /// <summary>
    /// Tabbed editor for a BACnet server device. It owns the variables and notification classes
    /// sub-editors, and merges their commands into its own.
    /// </summary>
    public class BacnetServerEditor : ModelViewModel<Item>,
        IChild<object>,
        IGuiContextProvider,
        ILocallyCommandable,
        IActivable,
        IFocusable,
        IDisposable
    {
        public const String DefaultViewKey = "BACNETSERVER_EDITOR";

        /// <summary>
        /// These values are tab positions and must match the tab order in the view.
        /// </summary>
        public const Int32 ServerVariablesTabIndex = 0;
        public const Int32 NotificationClassesTabIndex = 1;

        //=========================================================================================

        private volatile LookupBase m_Lookup;
        /// <summary>
        /// 0 means live and 1 means disposed. It is switched atomically, so Dispose runs only once.
        /// </summary>
        private Int32 m_DisposedState;

        private Int32 m_SelectedTabIndex;
        private BacnetNotificationClassesEditor m_NotificationClassesEditor;
        private BacnetServerVariablesEditor m_ServerVariablesEditor;

        //=========================================================================================

        public IParentInfo<Object> ParentInfo { get; private set; }

        //------------------------------------------------------------------------------

        public String Name
        {
            get { return ItemProperties.NameProperty.Get(WrappedItem); }
        }

        //------------------------------------------------------------------------------

        public Boolean IsLocked
        {
            get { return !EditingModes.Default.IsCurrent(); }
        }

        //------------------------------------------------------------------------------

        public Int32 SelectedTabIndex
        {
            get { return m_SelectedTabIndex; }
            set { DoPropertyChange(ref m_SelectedTabIndex, nameof(SelectedTabIndex), value); }
        }

        //------------------------------------------------------------------------------

        public BacnetNotificationClassesEditor NotificationClassesEditor
        {
            get { return m_NotificationClassesEditor; }
        }

        //------------------------------------------------------------------------------

        public BacnetServerVariablesEditor ServerVariablesEditor
        {
            get { return m_ServerVariablesEditor; }
        }

        //=========================================================================================

        public BacnetServerEditor(Item bacnetServerDevice)
            : base(DefaultViewKey, bacnetServerDevice)
        {
            this.ParentInfo = new ParentInfo();

            // The lookup is created before the sub-editors, which may resolve services through
            // this context when they are built.
            InitializeLookup();
            InitializeNotificationClassesEditor();
            InitializeVariablesEditor();
            InitializeCommands();
        }

        //=========================================================================================

        private void InitializeCommands()
        {
            // Add commands provided by nested editors.
            var selectElementCommand = new RoutedCommandModel<Object>(
                BacnetServerCommands.SelectElement,
                (param) =>
                {
                    // Only VariableModel parameters are handled. Anything else is ignored even
                    // though CanExecute always returns true.
                    if (param is VariableModel varModel)
                    {
                        // The tab is switched first so the variables editor is visible when it
                        // selects the variable.
                        SelectedTabIndex = ServerVariablesTabIndex;
                        m_ServerVariablesEditor.SelectVariable(param);
                    }
                },
                param => true);

            // Only the first command of the notification classes editor is re-exposed. The order
            // of that editor's command list decides which one it is.
            this.CommandList.AddRange(new[] { m_NotificationClassesEditor.Commands.First(), selectElementCommand });
        }

        //------------------------------------------------------------------------------

        private void InitializeNotificationClassesEditor()
        {
            m_NotificationClassesEditor = new BacnetNotificationClassesEditor(WrappedItem);
            m_NotificationClassesEditor.ParentInfo.ParentSetter = this;
        }

        //------------------------------------------------------------------------------

        private void InitializeVariablesEditor()
        {
            m_ServerVariablesEditor = new BacnetServerVariablesEditor(WrappedItem);
            m_ServerVariablesEditor.ParentInfo.ParentSetter = this;
        }

        //------------------------------------------------------------------------------

        private void InitializeLookup()
        {
            // A fresh composite lookup is made for each editor instance. A StackLookup child is
            // nested under it.
            m_Lookup = GlobalContext.LookupManager.GetNewLookup<BacnetServerEditor, CompositeLookup>(this,
                    x => new CompositeLookup(), false);

            // ActiveDocument is the nearest "solution" ancestor of the device, or null if there is
            // none.
            m_Lookup.SetValue("ActiveDocument", WrappedItem.ParentsFirstOrDefault("solution"));
            m_Lookup.AddChild(GlobalContext.LookupManager.GetLookup<BacnetServerEditor, StackLookup>(this,
                    x => new StackLookup(), true));

            // Offer own services globally in the whole UI context.
            ContextsList.Add(this);
        }

        //=========================================================================================

        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            if (propertyName.Equals(ItemProperties.NameProperty.Name))
                RaisePropertyChanged(nameof(Name));
        }

        //------------------------------------------------------------------------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // The field is read once into a local, so a concurrent Dispose that clears it cannot
            // cause a null dereference between the check and the use.
            var lookup = m_Lookup;
            if (lookup != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);
        }

        //=========================================================================================

        public void Dispose()
        {
            // A repeated or concurrent Dispose returns here.
            if (Interlocked.CompareExchange(ref m_DisposedState, 1, 0) == 1)
                return;

            // Dispose nested models and views.
            if (m_NotificationClassesEditor != null)
            {
                ((IDisposable)m_NotificationClassesEditor).Dispose();
                m_NotificationClassesEditor = null;
            }
            if (m_ServerVariablesEditor != null)
            {
                ((IDisposable)m_ServerVariablesEditor).Dispose();
                m_ServerVariablesEditor = null;
            }

            // Remove the lookup from the global lookups hierarchy.
            var lookup = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookup != null)
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookup);
        }
    }
}
