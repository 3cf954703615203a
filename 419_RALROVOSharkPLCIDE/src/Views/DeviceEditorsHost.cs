/*
 * Hosts the set of editors for one device item. On construction it asks the DeviceEditorFactories
 * singleton for an editor session and exposes that session's observable Editors list. It then
 * subscribes to the list so that IsSimple stays true only while exactly one editor exists. Dispose
 * releases both the subscription and the session.
 */
using System;
using System.Collections.Specialized;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory;

namespace RALROVO.SharkPLC.IDE.Views
{
    public sealed class DeviceEditorsHost : ModelViewModel<Item>, IFocusable, IActivable, IDisposable
    {
        private IDisposable m_EditorsSubscription;
        private DeviceEditorsSession m_EditorsSession;

        /// <summary>
        /// Pack URI of the device image, loaded on first access of Icon.
        /// </summary>
        private const string k_IconPath =
               "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/device_16_enabled.png";

        private System.Windows.Media.Imaging.BitmapSource m_Icon;

        public string Name
        {
            get
            {
                return ItemProperties.NameProperty.Get(WrappedItem);
            }
            set
            {
                ItemProperties.NameProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Fetched through BitmapCache on the first call only, then kept in m_Icon for later calls.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Icon
        {
            get
            {
                if (m_Icon == null)
                {
                    m_Icon = RALROVO.Controls.Wpf.BitmapCache.GetCreate(k_IconPath, RALROVO.Controls.Wpf.BitmapCachingOptions.None, true);
                }

                return m_Icon;
            }
        }

        public IObservableList<IEditorView> Editors { get; private set; }


        /// <summary>
        /// Set only by UpdateIsSimple, which compares the editor count with one.
        /// </summary>
        bool m_IsSimple;

        IEditorView m_SelectedEditor;

        public IEditorView SelectedEditor
        {
            get { return m_SelectedEditor; }
            set { ChangeProperty(ref m_SelectedEditor, value, "SelectedEditor"); }
        }

        public bool IsSimple
        {
            get { return m_IsSimple; }
            set { ChangeProperty(ref m_IsSimple, value, "IsSimple"); }
        }

        /// <summary>
        /// The base is named "editor" and wraps the device, whose name backs the Name property.
        /// </summary>
        public DeviceEditorsHost(Item device)
            : base("editor", device)
        {
            InitializeEditors(device);
        }

        /// <summary>
        /// Editors must be assigned before the handler is added and before UpdateIsSimple runs,
        /// because both read the list.
        /// </summary>
        void InitializeEditors(Item device)
        {
            m_EditorsSession = DeviceEditorFactories.Instance.CreateSession(device);
            Editors = m_EditorsSession.Editors;
            m_EditorsSubscription = Editors.AddCollectionChangedHandler(OnEditorsChanged);
            UpdateIsSimple();
        }

        void UpdateIsSimple()
        {
            IsSimple = Editors.Count == 1;
        }

        void OnEditorsChanged(INotifyCollectionChanged changed, NotifyCollectionChangedEventArgs args)
        {
            UpdateIsSimple();
        }

        /// <summary>
        /// Releases the change subscription together with the session that owns the editors.
        /// </summary>
        public void Dispose()
        {
            RALROVO.Core.Utility.DisposeHelpers.Cleanup(ref m_EditorsSubscription, ref m_EditorsSession);
        }
    }
}
