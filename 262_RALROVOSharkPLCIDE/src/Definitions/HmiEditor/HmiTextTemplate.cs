/*
 * Owns the menu-entry tree of one HMI text template item and moves it to and from storage.
 * LoadFrom passes the stream to LoadRoot, which wraps parsing in a Lazy. In non-lazy mode parsing
 * is forced at once; in lazy mode the data is first copied to memory and parsed on the first
 * RootMenuEntry read. Parsing runs with undo disabled, retries with repaired XML, applies template
 * informations and resolves function-block links. EnableUndo then adds every entry to the document
 * context, restarts link watching for Plc and Terminal templates, and sets IsLoaded. Pasted
 * entries get their links adapted to the template type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    [DebuggerDisplay("TextTemplate, Name = {TemplateName}, Project = {ProjectName}")]
    public class HmiTextTemplate
        : PropertyChangedNotifierBase, IPersistentDocument, IDocumentContextAware, IHmiTemplate, IExposedChangedNotificationMethod
    {
        #region Helper = PropertyProvider

        /// <summary>
        /// Weak, so ParentItem becomes null once the item is collected; most members read it
        /// without a null check.
        /// </summary>
        private WeakReferenceKey<Item> m_ParentItem;

        /// <summary>
        /// Set to HmiTextTemplateDocumentContext in the constructor. DisableUndo and EnableUndo act
        /// on it only when it is a SolutionDocumentContext.
        /// </summary>
        private IDocumentContext m_Context;
        /// <summary>
        /// Subscription that retries link resolution once the associated function block resolves.
        /// </summary>
        private IDisposable m_AssociatedFbResolvedSubscription;
        private bool m_IsDeleted;

        /// <summary>
        /// Gadget properties that AdaptPastedEntry checks on each pasted gadget; properties not
        /// defined for a gadget are skipped.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_AdaptableLinkProperties =
            new PropertyDefinitionBase[]
                {
                    HmiTextGadgetProperties.Link,
                    HmiTextGadgetProperties.AlarmStatusVariable,
                    HmiTextGadgetProperties.AcknowledgeVariable,
                    HmiTextGadgetProperties.ResetVariable,
                    HmiTextGadgetProperties.AlarmPointStateVariable,
                };

        #endregion Helper = PropertyProvider

        #region Subelements

        /// <summary>
        /// Cached root menu entry.
        /// </summary>
        private HmiTextRootMenuEntry m_TextRootMenuEntry;
        /// <summary>
        /// Root menu entry. This might be lazy loaders.
        /// </summary>
        private Lazy<bool> m_LoadHelper;
        private readonly object m_LoadLocker = new object();               // Lock to sync the load process.
        private static readonly object m_IsLoadingLocker = new object();   // Sync the lazy load signing
        private bool m_LoadStarted;                                        // Signals, whether loading started.
        private bool m_IsLoaded;                                           // signs, whether data loaded.

        #endregion Subelements

        #region Properties

        public bool IsDeleted
        {
            get => m_IsDeleted;
            set
            {
                // TryResolveFbLinks does nothing while this is true.
                DoPropertyChange(ref m_IsDeleted, nameof(IsDeleted), value);
            }
        }

        public Item ParentItem => m_ParentItem.Target;

        public string Postfix
        {
            get
            {
                // Returns null for any template type not listed.
                switch (TemplateType)
                {
                    case HmiTemplateType.FunctionBlock:
                        return ".fb.text";
                    case HmiTemplateType.Plc:
                        return ".plc.text";
                    case HmiTemplateType.Program:
                        return ".program.text";
                    case HmiTemplateType.Terminal:
                        return ".terminal.text";
                    default:
                        return null;
                }
            }
        }

        public IEnumerable<HmiTextMenuEntry> FlatChildren
        {
            get
            {
                // Reading RootMenuEntry can trigger a pending lazy load. The result is
                // materialized in pre-order, without the root.
                var root = RootMenuEntry;       // Load the Rootmenu entry. By design, the document knows its root.
                return root != null ? GetFlattedChildren(root).ToList() : Enumerable.Empty<HmiTextMenuEntry>();
            }
        }

        public bool IsLoaded => m_IsLoaded;

        /// <summary>
        /// Returns the cached root; only the first caller that wins TryEnterLoading runs the lazy
        /// loader. Later callers wait up to 10 seconds on m_LoadLocker for that load, then return
        /// whatever root is cached, or raise the error of a failed load again.
        /// </summary>
        public HmiTextRootMenuEntry RootMenuEntry
        {
            get
            {
                // A null helper means no load is pending or the load has already succeeded.
                if (m_LoadHelper != null)
                {
                    if (TryEnterLoading())
                    {
                        Monitor.Enter(m_LoadLocker);
                        try
                        {
                            // Lazy initializer in progress.
                            var doLoad = m_LoadHelper.Value;
                            // Cleared only after Value returns. If the loader throws, the helper
                            // stays set and m_LoadStarted stays true.
                            m_LoadHelper = null;
                        }
                        finally
                        {
                            Monitor.Exit(m_LoadLocker);
                        }
                    }
                    else
                    {
                        // A thread already inside the load, reached from the loader itself, skips
                        // waiting and touching the Lazy and gets the root as it currently stands.
                        if (!Monitor.IsEntered(m_LoadLocker))
                        {
                            // If the wait times out, the cached root is returned as it is.
                            if (Monitor.TryEnter(m_LoadLocker, 10000))
                            {
                                Monitor.Exit(m_LoadLocker);
                                // A failed load leaves the helper set; reading it raises the stored error again.
                                var pending = m_LoadHelper;
                                if (pending != null)
                                {
                                    var loaded = pending.Value;
                                }
                            }
                        }
                    }
                }
                return m_TextRootMenuEntry;
            }
            internal set
            {
                // LoadImplementation uses this setter to replace the root.
                DoPropertyChange(ref m_TextRootMenuEntry, nameof(RootMenuEntry), value);
            }
        }

        public Guid ParentGuid => ItemProperties.IdProperty.Get(ParentItem);

        #endregion Properties

        #region Constructors

        public HmiTextTemplate(Item parentItem)
        {
            // The constructor starts with an empty root, so RootMenuEntry is usable before any
            // load.
            m_ParentItem = WeakExtensions.AsWeakKey(parentItem);
            m_TextRootMenuEntry = new HmiTextRootMenuEntry(this);
            m_Context = new HmiTextTemplateDocumentContext();
        }

        #endregion Constructors

        #region Item event handler

        internal void OnRestored()
        {
            // Restore and delete toggle link watching on the root's whole tree together with the
            // deleted flag.
            IsDeleted = false;
            m_TextRootMenuEntry.StartWatchingLinks();
        }

        internal void OnDeleted()
        {
            IsDeleted = true;
            m_TextRootMenuEntry.StopWatchingLinks(true);
        }

        internal void OnHmiTemplateRenamed(string newName)
        {
            if (TemplateName.Equals(newName))
            {
                return;
            }

            if (TemplateType == HmiTemplateType.Plc)
            {
                var terminals =
                    GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().ToList();
                var relativeDir = ParentItem.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty);

                foreach (var terminal in terminals)
                {
                    var config = TextMenuProperties.DeviceTemplate.Get(terminal);
                    if (config == null || config.TargetTemplate != this)
                    {
                        continue;
                    }

                    return;
                }
            }
            else if (TemplateType == HmiTemplateType.Terminal)
            {
                var terminals =
                    GlobalContext.LookupManager.GlobalLookup["solution_items"]
                    .WhereIsItem("terminal")
                    .OfType<Item>().ToList();
                var relativeDir =
                    ParentItem.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty);

                foreach (var terminal in terminals)
                {
                    var info = TextMenuProperties.DeviceTemplate.Get(terminal);
                    if (info == null || info.TargetTemplate != this)
                    {
                        continue;
                    }

                    return;
                }
            }
        }

        public string CreateRelativeExportPath(Item target)
        {
            return CreateRelativeExportPath(target, TemplateName, TemplateType);
        }

        public static string CreateRelativeExportPath(
            Item target,
            string name,
            HmiTemplateType templateType)
        {
            // Example: item id X, name "Main" → "X_Main", then ".lcdmenu" for Plc or ".txt" for
            // Terminal. Every other type throws.
            var filename = string.Format("{0}_{1}", target.Get(ItemProperties.IdProperty).ToString(), name);

            if (templateType == HmiTemplateType.Plc)
            {
                return filename + ".lcdmenu";
            }
            if (templateType == HmiTemplateType.Terminal)
            {
                return filename + ".txt";
            }

            throw new EndOfStreamException($"Type {templateType} can't be exported.");
        }

        /// <summary>
        /// For export in config
        /// </summary>
        public string GetExportPath(Item targetItem)
        {
            // The result is the nearest definition stream directory of the owning item, a platform
            // separator, then the relative export name.
            if (targetItem == null)
            {
                throw new ArgumentNullException(nameof(targetItem));
            }

            return string.Format(
                "{0}{1}{2}",
                ParentItem.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty),
                Path.DirectorySeparatorChar,
                CreateRelativeExportPath(
                    targetItem,
                    TemplateName,
                    TemplateType));
        }

        /// <summary>
        /// Pre-order walk that yields every entry except the root, recursing through ChildrenEx.
        /// </summary>
        private static IEnumerable<HmiTextMenuEntry> GetFlattedChildren(HmiTextMenuEntry root)
        {
            if (!(root is HmiTextRootMenuEntry))
            {
                yield return root;
            }

            foreach (var child in root.ChildrenEx)
            {
                foreach (var c in GetFlattedChildren(child))
                {
                    yield return c;
                }
            }
            yield break;
        }

        public void ClearErrorsAndWarnings()
        {
            // An unloaded template is skipped, so clearing does not force a lazy load.
            if (m_IsLoaded == false) return;

            var allItems = FlatChildren.ToList();

            foreach (var item in allItems)
            {
                // Flags are written only when set, to avoid change notifications for unchanged
                // entries.
                if (item.HasBuildError)
                {
                    item.HasBuildError = false;
                }

                if (item.HasBuildWarning)
                {
                    item.HasBuildWarning = false;
                }
            }
        }

        /// <summary>
        /// Clear the tree for reimport.
        /// </summary>
        internal void Clear()
        {
            // Removes from the end until the list is empty. The entries are not flagged deleted
            // here.
            while (RootMenuEntry.Children.Count > 0)
            {
                RootMenuEntry.Children.RemoveAt(RootMenuEntry.Children.Count - 1);
            }
        }

        #endregion Item event handler

        #region IPersistentDocument

        public IDocumentContext Context => m_Context;

        private void LoadRoot(Stream documentData)
        {
            // In lazy mode the whole stream is copied into memory at its current position, because
            // parsing happens later and the Lazy closure keeps only that copy. Length is cast to
            // int for the buffer capacity.
            var lazy = ParentItem.Get(HmiTextTemplateItemProperties.UseLazyLoadProperty);

            // Mirror the layer data into memory to avoid annoying IDE blocking while slow io.
            // Beside this there is no working memory overhead, because the io system cache will be
            // full in a while, because the project was loaded.

            var stream = documentData;
            if (lazy)
            {
                var oldPos = stream.Position;
                var memStream = new MemoryStream((int)stream.Length);
                stream.CopyTo(memStream);
                memStream.Position = oldPos;
                stream = memStream;
            }

            // LoadImplementation disposes the stream it is given, so the stream cannot be parsed a
            // second time.
            m_LoadHelper = new Lazy<bool>(
                () =>
                {
                    LoadImplementation(stream);
                    return true;
                });

            if (!lazy)
            {
                // Reading the getter forces the Lazy at once when loading is not lazy.
                var root = RootMenuEntry.Children;
            }
        }

        /// <summary>
        /// Parses the stream and replaces the root, falling back to an empty root when nothing was
        /// read. It applies template informations and resolves FB links. Any exception is passed
        /// on to the caller, and EnableUndo always runs in finally.
        /// </summary>
        private void LoadImplementation(Stream documentData)
        {
            try
            {
                // Undo is disabled before the root is replaced, so the load is not recorded. For
                // Plc and Terminal this also stops link watching on the current root.
                DisableUndo();

                using (documentData)
                {
                    var serializer = new RalrovoXmlSerializer(documentData);
                    var root = LoadDocument(serializer);

                    if (root == null)
                    {
                        // An empty document still gets a fresh empty root.
                        RootMenuEntry = new HmiTextRootMenuEntry(this);
                    }
                    else
                    {
                        RootMenuEntry = root;
                    }

                    // Apply template information.
                    var variableInformations = RootMenuEntry.TemplateInformations;
                    // The stored informations are applied to the top-level entries of the loaded
                    // tree, then dropped.
                    HmiTemplateProcessorsText.ApplyTemplateInformations(
                        ParentItem,
                        variableInformations,
                        RootMenuEntry.ChildrenEx);
                    RootMenuEntry.TemplateInformations = null;  // Do not need it more.

                    if (TemplateType == HmiTemplateType.FunctionBlock)
                    {
                        TryResolveFbLinks();
                    }
                }

                // References are updated later on the UI thread, after loading has returned.
                GlobalContext.UIContext.Post(
                    _ =>
                    {
                        ReferencesManager.Update();
                    }, null);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // EnableUndo also sets m_IsLoaded, so the template counts as loaded even after a
                // failed parse.
                EnableUndo();
            }
        }

        private HmiTextRootMenuEntry LoadDocument(RalrovoXmlSerializer serializer)
        {
            try
            {
                // On failure, two repairs are tried on the parsed XML. A repair that matches but
                // fails rethrows the original exception, as does the case where no repair matches.
                // Otherwise the repaired document is read again.
                return serializer.ReadRoot<HmiTextRootMenuEntry>("http://dev.example/shark-ide-2", nameof(RootMenuEntry), this);
            }
            catch (Exception firstException)
            {
                // try to fix the xml-docment.
                var document = serializer.Document;
                if (document == null)
                {
                    throw;
                }

                var fixApplied = false;

                // Fix 1: fix script link stuff.
                if (Module.HmiLinkUpdateTask.CheckTemplateDocument(document))
                {
                    if (!Module.HmiLinkUpdateTask.FixTemplate(document, TemplateType))
                    {
                        throw;
                    }

                    fixApplied = true;
                }

                // Fix 2: Wrong empty child elements
                if (HmiStateMappingsRefactorFix.CheckTemplateDocument(document))
                {
                    if (!HmiStateMappingsRefactorFix.FixTemplateDocument(document))
                    {
                        throw;
                    }
                    fixApplied = true;
                }

                if (!fixApplied)
                {
                    throw;
                }

                serializer = new RalrovoXmlSerializer(document);
                return serializer.ReadRoot<HmiTextRootMenuEntry>("http://dev.example/shark-ide-2",
                    nameof(RootMenuEntry), this);
            }
        }

        /// <summary>
        /// Returns true only for the first caller on this instance. m_LoadStarted is never reset,
        /// so later helpers are evaluated through the waiting branch of RootMenuEntry.
        /// </summary>
        private bool TryEnterLoading()
        {
            var result = false;
            Monitor.Enter(m_IsLoadingLocker);
            if (!m_LoadStarted)
            {
                m_LoadStarted = result = true;
            }
            Monitor.Exit(m_IsLoadingLocker);
            return result;
        }

        public void LoadFrom(Stream documentData)
        {
            // The manager is notified before parsing is set up.
            HmiTextTemplateManager.Current.OnHmiTemplateDocumentLoadStarted(this);
            LoadRoot(documentData);
        }


        public void StoreTo(Stream documentData)
        {
            var tree = RootMenuEntry.Children;
            var serializer = new RalrovoXmlSerializer(documentData);

            // Reading RootMenuEntry forces any pending lazy load, so the whole tree is written.
            serializer.WriteRoot("http://dev.example/shark-ide-2", nameof(RootMenuEntry), RootMenuEntry);
        }

        private void TryResolveFbLinks()
        {
            // Any earlier subscription is dropped first, so at most one retry handler exists.
            if (m_AssociatedFbResolvedSubscription != null)
            {
                m_AssociatedFbResolvedSubscription.Dispose();
                m_AssociatedFbResolvedSubscription = null;
            }

            if (IsDeleted)
            {
                return;
            }

            var fbRef = AssociatedFunctionBlock;
            if (fbRef == null)
            {
                return;
            }

            // An unresolved element subscribes for a retry when it resolves. A resolved function
            // block gets the auto-resolving library path links of non-mirrored entries resolved
            // against it, and any other element type does nothing.
            LibraryElement element = fbRef.Element;
            if (element == null)
            {
                // Subscribe to element, if not resolved.
                m_AssociatedFbResolvedSubscription = fbRef.AddPropertyChangedHandler(
                    _ =>
                    {
                        TryResolveFbLinks();
                    }, nameof(LibraryElementReference.Element));
            }
            else if (element is FunctionBlockType)
            {
                var outputGadgets = FlatChildren.Where(ch => !(ch is HmiMirroredTextMenuEntry))
                    .Select(entry => entry.Gadget).ToList();

                var outputLinks = HmiTextGadgetManager.Current.ExtractLinksFromTextGadgets(outputGadgets, true, true)
                    .Select(t => t.Item2).OfType<LibraryElementPathLink>();

                var links = outputLinks.Where(l => l.TryAutoResolve).ToList();

                if (links.Count > 0)
                {
                    foreach (var link in links)
                    {
                        link.TryResolve(element as FunctionBlockType);
                    }
                }
            }
        }
        #endregion IPersistentDocument

        #region IDocumentContextAware

        internal void DisableUndo()
        {
            // The root field is used instead of the property here and in EnableUndo, so these
            // calls cannot re-enter the lazy load they run inside.
            if (!(m_Context is SolutionDocumentContext context))
                return;

            context.AllowUndo = false;

            switch (TemplateType)
            {
                case HmiTemplateType.Plc:
                case HmiTemplateType.Terminal:
                    m_TextRootMenuEntry.StopWatchingLinks(true);
                    break;
            }
        }

        internal void EnableUndo()
        {
            // Without a SolutionDocumentContext, the method only marks the template loaded.
            if (!(m_Context is SolutionDocumentContext context))
            {
                m_IsLoaded = true;
                return;
            }

            context.AllowUndo = true;
            context.AdaptDocumentPart(this);
            context.AdaptDocumentPart(m_TextRootMenuEntry);

            // Entries join the context recursively, after the template and the root.
            foreach (var entry in m_TextRootMenuEntry.ChildrenEx)
            {
                AdaptEntries(entry, context);
            }

            switch (TemplateType)
            {
                case HmiTemplateType.Plc:
                case HmiTemplateType.Terminal:
                    m_TextRootMenuEntry.StartWatchingLinks();
                    break;
            }
            m_IsLoaded = true;
        }

        private void AdaptEntries(HmiTextMenuEntry source, IDocumentContext context)
        {
            // An immutable entry and its subtree are skipped, and an immutable child list is not
            // descended.
            if (source is IImmutable)
            {
                return;
            }

            context.AdaptDocumentPart(source);

            if (source.Children is IImmutable)
            {
                return;
            }

            foreach (var childEntry in source.ChildrenEx)
            {
                AdaptEntries(childEntry, context);
            }
        }

        #endregion IDocumentContextAware

        public void AdaptPastedEntry(HmiTextMenuEntry output, IDeferredReference originalAssociatedSourceReference)
        {
            if (output == null)
            {
                return;
            }

            // For each adaptable link, the adapter for the template type is tried. If none
            // succeeds, the link is set to null. An unrecognized template type therefore clears
            // every link.
            var gadget = output.Gadget;
            if (gadget != null)
            {
                foreach (var prop in m_AdaptableLinkProperties)
                {
                    if (!prop.IsDefinedFor(gadget))
                    {
                        continue;
                    }

                    var link = prop.Get(gadget) as HmiLinkBase;
                    if (link == null)
                    {
                        continue;
                    }

                    var adaptToNullValue = true;
                    switch (TemplateType)
                    {
                        case HmiTemplateType.FunctionBlock:
                            {
                                if (LinkHelpers.TryAdaptForFunctionBlockTemplate(link, out var adapted, out var valueChanged))
                                {
                                    if (valueChanged)
                                    {
                                        prop.Set(gadget, adapted);
                                    }
                                    adaptToNullValue = false;
                                }
                            }
                            break;
                        case HmiTemplateType.Program:
                            {
                                if (LinkHelpers.TryAdaptForProgramTemplate(link, AssociatedProgram, out var adapted, out var valueChanged))
                                {
                                    if (valueChanged)
                                    {
                                        prop.Set(gadget, adapted);
                                    }
                                    adaptToNullValue = false;
                                }
                            }
                            break;
                        case HmiTemplateType.Plc:
                            {
                                if (LinkHelpers.TryAdaptForPlcTemplate(link, out var adapted, out var valueChanged))
                                {
                                    if (valueChanged)
                                    {
                                        prop.Set(gadget, adapted);
                                    }
                                    adaptToNullValue = false;
                                }
                            }
                            break;
                        case HmiTemplateType.Terminal:
                            {
                                // A device link is kept as it is. Any other link is adapted
                                // against the original source reference when that reference is an
                                // ItemReference.
                                if (link is DeviceLink)
                                {
                                    // no need to adapt a device link
                                    adaptToNullValue = false;
                                }
                                // Adapt plc link.
                                else if (LinkHelpers.TryAdaptForTerminalTemplate(link, originalAssociatedSourceReference as ItemReference, out var adapted))
                                {
                                    prop.Set(gadget, adapted);
                                    adaptToNullValue = false;
                                }
                                break;
                            }
                    }

                    if (adaptToNullValue)
                    {
                        prop.Set(gadget, null);
                    }
                }
            }

            // Descendants are adapted only when the entry can add children.
            if (!output.CanAddChildren)
            {
                return;
            }

            foreach (var child in output.ChildrenEx)
            {
                AdaptPastedEntry(child, originalAssociatedSourceReference);
            }
        }

        #region Ownertype related

        public string TemplateName => ParentItem.Get(ItemProperties.NameProperty);

        /// <summary>
        /// Name of the nearest "hmi_project" item among the parent item and its ancestors, or null
        /// when there is none.
        /// </summary>
        public string ProjectName => ParentItem.ParentsAndSelfFirstOrDefault("hmi_project")?.Get(HmiProjectProperties.NameProperty);

        public HmiTemplateType TemplateType => ParentItem.Get(HmiTextTemplateItemProperties.TypeProperty);

        public IDeferredReference AssociatedReference
        {
            get
            {
                // Selects the reference that matches the template type; unknown types give null.
                switch (TemplateType)
                {
                    case HmiTemplateType.FunctionBlock:
                        return AssociatedFunctionBlock;
                    case HmiTemplateType.Plc:
                        return AssociatedPlc;
                    case HmiTemplateType.Program:
                        return AssociatedProgram;
                    case HmiTemplateType.Terminal:
                        return AssociatedTerminal;
                    default:
                        return null;
                }
            }
        }

        public LibraryElementReference AssociatedFunctionBlock
        {
            get
            {
                var item = ParentItem;

                return item?.Get(HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty);
            }
        }

        public LibraryElementReference AssociatedProgram
        {
            get
            {
                var item = ParentItem;

                return item?.Get(HmiTextTemplateItemProperties.AssociatedProgramProperty);
            }
        }

        public ItemReference AssociatedPlc
        {
            get
            {
                var item = ParentItem;

                return item?.Get(HmiTextTemplateItemProperties.AssociatedPlcProperty);
            }
        }

        public ItemReference AssociatedTerminal
        {
            get
            {
                var item = ParentItem;

                return item?.Get(HmiTextTemplateItemProperties.AssociatedTerminalProperty);
            }
        }

        #endregion Ownertype related

        /// <summary>
        /// Checks, if the value of the "AssociatedReference" property is valid and resolved.
        /// Therefore plc-editor, terminal editor, fb and program editor.
        /// Has no effect for text menu entry templates.
        /// </summary>
        internal bool HasResolvedAssociatedObject()
        {
            var reffed = AssociatedReference;
            return reffed != null && reffed.IsResolved;
        }

        /* These helper are used, because gengeric call of RaisePropertyChanged runs to huge code.
         * Handmaded helper methods produce some very small methods.
         */
        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            // Explicit interface member that forwards to the inherited notifier, so callers
            // outside the class can raise change notifications.
            RaisePropertyChanged(propertyName);
        }
    }
}
