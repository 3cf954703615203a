/*
 * Holds the shared state for exporting one HMI graphic template. It keeps connection storages
 * keyed by device reference, page storages keyed by page view, and a lazily built editor view of
 * the template. Callers register each connection and each page once, since a second registration
 * throws. They then get variables, history ids, connections and per-page work items through the
 * matching storage. Both registries are guarded by the inherited m_MainLock. Dispose releases the
 * editor view only if it was ever built.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Factory;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class BuildHmiGraphicTemplateBundleParameters : BuildHmiTemplateBaseBundleParameters<HmiGraphicTemplate, GraphicalConnectionInfoStorage>, IDisposable
    {
        private Lazy<HmiGraphicTemplateEditorView> m_ExportEditor = null;
        public HmiGraphicTemplateEditorView TemplateEditor => m_ExportEditor.Value;

        private ConnectionProfile m_ConnectionProfile = null;
        public ConnectionProfile ConnectionProfile => m_ConnectionProfile;

        protected Dictionary<IGraphicEditorPageView, PageInfoStorage> m_RegisteredPages = null;
        public System.IO.DirectoryInfo WorkingDirectory { get; set; }

        public BuildHmiGraphicTemplateBundleParameters(Item targetDevice, HmiGraphicTemplate targetTemplate, DeployPlatformRegistration deployPlatform, TaskBundleParameters parentParameters)
            : base(targetDevice, targetTemplate, deployPlatform, parentParameters)
        {
            m_RegisteredPages = new Dictionary<IGraphicEditorPageView, PageInfoStorage>();
            m_ConnectionProfile = new ConnectionProfile();

            // Passing true makes the Lazy thread-safe, so only one editor view is built even if
            // several threads first read TemplateEditor at once. GetGadgetCount is called on each
            // graphic page before the view is returned.
            m_ExportEditor = new Lazy<HmiGraphicTemplateEditorView>(() =>
            {
                var hmiGraphicTemplateEditorView = new HmiGraphicTemplateEditorView(base.TargetTemplate, GraphicEditorViewFactoryDefault.Instance);
                foreach(var page in hmiGraphicTemplateEditorView.Pages.OfType<IGraphicEditorGraphicPageView>())
                    page.GetGadgetCount();

                return hmiGraphicTemplateEditorView;
            }, true);
        }

        /// <summary>
        /// Each new storage gets the current connection count as its index, so the first device
        /// registered gets 0, the next 1, and so on.
        /// </summary>
        public override void RegisterConnection(Item device, HmiConnectionData connectionData)
        {
            var deviceRef = device.GetRef();

            lock (m_MainLock)
            {
                if (base.GetConnectionStorage(deviceRef) == null)
                {
                    var variableStorage = new GraphicalConnectionInfoStorage(connectionData, this.ConnectionProfile, m_Connections.Count);
                    m_Connections.Add(deviceRef, variableStorage);
                    return;
                }
            }

            // Reached only when the device already has a storage; the throw happens after the lock
            // is released.
            throw new Exception();
        }

        public object GetRetrieveHistoryIdMap(Item device)
        {
            var variableStorage = base.GetConnectionStorage(device.GetRef());
            if (variableStorage == null)
                return null;

            return variableStorage.GetHistoryIdMap(device);
        }

        public uint GetRetrieveHistoryId(Item variableSource, IHmiExportableVariableLink variableLink, HmiOffsetData offsetData)
        {
            // A null link gives history id 0 without looking up any storage.
            if (variableLink == null)
                return 0;

            var variableStorage = base.GetConnectionStorage(variableSource.GetRef());
            // The source must already be registered with RegisterConnection.
            return variableStorage.GetRetrieveHistoryId(variableSource, variableLink, offsetData);
        }

        protected PageInfoStorage GetPageStorage(IGraphicEditorPageView page)
        {
            lock (m_MainLock)
            {
                PageInfoStorage storage = null;
                // TryGetValue leaves storage null for a page that was never registered.
                m_RegisteredPages.TryGetValue(page, out storage);
                return storage;
            }
        }

        public void RegisterPage(IGraphicEditorPageView page, int orderIndex)
        {
            lock (m_MainLock)
            {
                // GetPageStorage takes m_MainLock again on the same thread; C# locks are
                // reentrant, so this does not deadlock.
                var storage = GetPageStorage(page);
                if (storage == null)
                {
                    storage = new PageInfoStorage(orderIndex);
                    m_RegisteredPages.Add(page, storage);
                    return;
                }
            }

            // Reached only for a page that is already registered.
            throw new Exception();
        }

        public IGraphicEditorPageView[] GetRegisteredPages()
        {
            IGraphicEditorPageView[] result = null;

            lock (m_MainLock)
            {
                // The array is sized inside the lock so that its length matches the pages being
                // copied.
                result = new IGraphicEditorPageView[m_RegisteredPages.Count];

                int index = 0;
                // Pages come back in ascending OrderIndex, not in registration order. For example,
                // pages registered with indexes 2, 0, 1 are returned as 0, 1, 2. OrderBy is
                // stable, so equal indexes keep the dictionary's enumeration order.
                foreach(var pair in m_RegisteredPages.OrderBy(p => p.Value.OrderIndex))
                    result[index++] = pair.Key;
            }
            return result;
        }

        public void CloseVariableStorages()
        {
            lock (m_MainLock)
            {
                // Only page storages are marked read-only; connection storages are left as they
                // are.
                foreach (var pageInfo in m_RegisteredPages.Values)
                    pageInfo.SetReadOnly();
            }
        }

        public IEnumerable<Tuple<LinkedVariable, Variable, Connection>> GetRegisteredPageVariables(IGraphicEditorPageView page, bool systemDateTimeVariables = false)
        {
            // The page must have been registered, since the storage is used without a null check.
            var storage = GetPageStorage(page);
            return storage.GetPageVariables(systemDateTimeVariables);
        }

        public void Dispose()
        {
            // Swapping in null means a second Dispose call finds nothing to release. The
            // IsValueCreated check avoids building the editor view only to dispose it.
            var editor = Interlocked.Exchange(ref m_ExportEditor, null);
            if (editor != null && editor.IsValueCreated)
                editor.Value.Dispose();
        }
        public string GetDisplayName(string name) => name;

        public bool TryGetConnection(ItemReference variableSourceRef, out Connection connection)
        {
            // connection is set to null first so the false result always comes with a null out
            // value.
            connection = null;
            var variableStorage = base.GetConnectionStorage(variableSourceRef);
            if (variableStorage == null)
                return false;

            connection = variableStorage.Connection;
            return true;
        }

        public Variable GetCreateSystemDateTimeVariable(ItemReference targetRef, String timeZoneSource)
        {
            var variableStorage = base.GetConnectionStorage(targetRef);
            if (variableStorage == null)
                return null;

            // Only the reference's ItemId is passed on to the storage.
            return variableStorage.GetCreateSystemDateTimeVariable(targetRef.ItemId, timeZoneSource);
        }
        public Variable GetSystemDateTimeVariable(ItemReference targetRef)
        {
            var variableStorage = base.GetConnectionStorage(targetRef);
            if (variableStorage == null)
                return null;

            return variableStorage.GetSystemDateTimeVariable();
        }

        /// <summary>
        /// Requires a prior RegisterPage for this page; otherwise GetPageStorage returns null.
        /// </summary>
        public void RegisterPageVariable(IGraphicEditorPageView page, LinkedVariable linkedVariable, Variable variable, Connection connection, bool isSystemDateTime = false) 
            => GetPageStorage(page).RegisterVariable(linkedVariable, variable, connection, isSystemDateTime);

        /// <summary>
        /// Both lookups require that RegisterConnection was already called for targetRef.
        /// </summary>
        public Variable GetCreateVariable(ItemReference targetRef, HmiOffsetData hmiOffsetData, String timeZoneSource) => base.GetConnectionStorage(targetRef).GetCreateVariable(hmiOffsetData, timeZoneSource);
        public Variable GetVariable(ItemReference targetRef, HmiOffsetData hmiOffsetData) => base.GetConnectionStorage(targetRef).GetVariable(hmiOffsetData);

        /// <summary>
        /// Throws for an unregistered page. workLocker is the object the page workspace pairs with
        /// the item for that key.
        /// </summary>
        public TItem GetCreatePageWorkItem<TItem>(IGraphicEditorPageView page, String key, Func<TItem> factory, out Object workLocker)
        {
            workLocker = null;
            var storage = GetPageStorage(page);
            if(storage == null)
                throw new Exception();

            return storage.Workspace.GetCreateWorkItem(key, factory, out workLocker);
        }
        /// <summary>
        /// Returns the workspace's Lazy, which pairs the item with its locker object.
        /// </summary>
        public Lazy<Tuple<TItem, Object>> GetCreatePageWorkItemLazy<TItem>(IGraphicEditorPageView page, String key, Func<TItem> factory)
        {
            var storage = GetPageStorage(page);
            if (storage == null)
                throw new Exception();

            return storage.Workspace.GetCreateWorkItemLazy(key, factory);
        }

        /// <summary>
        /// Unlike the create variants, an unregistered page gives false with default outputs
        /// instead of an exception.
        /// </summary>
        public bool TryGetPageWorkItem<TItem>(IGraphicEditorPageView page, String key, out TItem result, out Object workLocker)
        {
            result = default(TItem);
            workLocker = null;
            var storage = GetPageStorage(page);
            if (storage == null)
                return false;

            return storage.Workspace.TryGetWorkItem(key, out result, out workLocker);
        }
    }
}
