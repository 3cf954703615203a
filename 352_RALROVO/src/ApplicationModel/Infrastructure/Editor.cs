using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A view opened for a document in a region of the shell (written from its callers,
    /// 419's open-editor and solution commands, 369, 262, the shell's document adapter): while open
    /// it stands in the global lookup under "editor", where the commands find the editor of a
    /// document (by Document and ViewKey) or of a view (by ViewModel). Disposing it closes the view:
    /// it leaves the region and the lookup, and the view is disposed when it is disposable.
    /// </summary>
    public sealed class Editor : IDisposable
    {
        private readonly SingleElementLookup m_Lookup = new SingleElementLookup();
        private bool m_Disposed;

        private Editor(IViewModel viewModel, object document, string region, string viewKey)
        {
            ViewModel = viewModel;
            Document = document;
            RegionName = region;
            ViewKey = viewKey;
            m_Lookup.SetValue("editor", this);
        }

        public IViewModel ViewModel { get; private set; }

        public object Document { get; private set; }

        public string RegionName { get; private set; }

        public string ViewKey { get; private set; }

        /// <summary>Closed (424's address view skips closed editors).</summary>
        public bool IsDisposed => m_Disposed;

        /// <summary>
        /// Adds the view to the region, activates it and registers the editor.
        /// </summary>
        public static Editor Open(IViewModel view, object document, string region = RegionNames.DocumentsRegion, string viewKey = null)
        {
            var editor = new Editor(view, document, region, viewKey);
            var target = GlobalContext.RegionManager.Regions[region];
            target.Add(view);
            target.Activate(view);
            GlobalContext.LookupManager.ModulesLookup.AddChild(editor.m_Lookup);
            return editor;
        }

        public void Dispose()
        {
            if (m_Disposed)
                return;
            m_Disposed = true;
            GlobalContext.LookupManager.ModulesLookup.RemoveChild(m_Lookup);
            if (GlobalContext.RegionManager.Regions.ContainsRegionWithName(RegionName))
            {
                var target = GlobalContext.RegionManager.Regions[RegionName];
                if (target.Views.Contains(ViewModel))
                    target.Remove(ViewModel);
            }
            var disposable = ViewModel as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
    }
}
