/*
 * Collects parts exported through MEF and registers them with the application's managers: routed
 * commands, menus, command implementations, lookup actions, tasks and task bundles, editing modes
 * and definition chunks. The constructor subscribes to the application-initialized event so that
 * tool views are placed in regions later. Initialize runs AutoRegister first, which walks the
 * imported arrays in a fixed order and ends with AutoRegisterItems. After that it attaches the
 * three shared menus to their regions. Each lookup action is bound to the global lookup through
 * the generic SetupLookupAction, and the subscription tokens are kept in a list.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Xml;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Collections.Specialized;
using System.Reflection;
using RALROVO.ApplicationModel.Lookup;
using System.Runtime.CompilerServices;

namespace RALROVO.ApplicationModel.Definitions
{
    [Export(typeof(IModule))]
    class BaseModule : IModule
    {
        private static readonly RalrovoTraceSource m_Trace = TraceManager.Get(typeof(BaseModule), "module", "declaration", "debug");
        private static readonly RalrovoTraceSource m_LookupHandlerTrace = TraceManager.Get(typeof(BaseModule), "handler", "lookup", "statistics", "debug");

        private readonly IRegionManager m_RegManager;
        private readonly IDisposable m_AppInitialized;

        /// <summary>
        /// The imported fields are set by MEF after construction, so only code that runs later,
        /// such as Initialize or the event handler in the constructor, can read them.
        /// </summary>
        [Import]
        private Infrastructure.CommandManager m_CmdMan = null;
        [Import]
        private TaskManager m_TaskMan = null;
        [Import]
        private LookupManager m_LookupMan = null;
        [ImportMany]
        private Lazy<ICommand>[] m_CommandImplementations = null;
        [ImportMany]
        private Lazy<RoutedCommand, ICommandMetadata>[] m_AutoCommands = null;
        [ImportMany]
        private Lazy<IToolView, IToolViewMetadata>[] m_ToolViews = null;
        [ImportMany]
        private Lazy<ModeIdentity>[] m_EditingModes = null;
        [ImportMany]
        private System.Lazy<MenuPartDefinition, IMenuPartDefinitionMetadata>[] m_AutoMenus = null;
        [ImportMany("event_subscription")]
        private Lazy<IDisposable>[] m_EventSubscriptions = null;
        [ImportMany("lookup_subscription")]
        private Lazy<object, ILookupActionMetadata>[] m_LookupActions = null;
        [ImportMany]
        private Lazy<Delegate, ITaskMetadata>[] m_Tasks = null;
        [ImportMany]
        private Lazy<TaskBundleDefinition>[] m_Bundles = null;
        [ImportMany]
        private Lazy<IDefinitionChunk, IIMetadataDefinitionMetadata>[] m_AutoItems = null;
        [ImportMany]
        private Lazy<IDefinitionChunk>[] m_PAutoItems = null;

        protected MenuManager MainMenu => GlobalContext.MainMenu;

        protected MenuManager RibbonMenu => GlobalContext.RibbonMenu;

        protected MenuManager ContextMenu => GlobalContext.ContextMenu;

        [ImportingConstructor]
        public BaseModule()
        {
            // The region manager is read once here and reused by Initialize.
            m_RegManager = GlobalContext.RegionManager;

            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // The handler runs on the UI thread and only when the event payload is false. Tool
            // views are registered sorted by Name, and a view whose metadata has no RegionName
            // goes to the "Anchorables" region.
            m_AppInitialized = ApplicationEvents.ApplicationInitializedEvent.Subscribe(x =>
            {
                foreach(var toolView in m_ToolViews.OrderBy(t => t.Value.Name))
                    GlobalContext.RegionManager.RegisterViewWithRegion(toolView.Metadata.RegionName ?? "Anchorables", () => toolView.Value);
            }, ThreadOption.UIThread, x => !x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            AutoRegister();

            // The menus are registered only after AutoRegister, so each region receives the shared
            // menu objects with their auto-registered parts already added.
            m_RegManager.RegisterViewWithRegion("MainMenu", () => GlobalContext.MainMenu);
            m_RegManager.RegisterViewWithRegion("ContextMenu", () => GlobalContext.ContextMenu);
            m_RegManager.RegisterViewWithRegion("RibbonMenu", () => GlobalContext.RibbonMenu);
        }

        /// <summary>
        /// Wraps the imported ICommand implementations so they can be offered to the lookup system
        /// as one ICommandable.
        /// </summary>
        private class Commandable : ICommandable
        {
            public IEnumerable<ICommand> Commands => m_Commands;
            public List<ICommand> m_Commands = new List<ICommand>();
        }

        /// <summary>
        /// Holds the tokens returned by SetupLookupAction so that the subscriptions are referenced
        /// by this module.
        /// </summary>
        private List<object> m_LookupActionSubscriptions = new List<object>();

        private void AutoRegister()
        {
            // Each routed command is registered with an empty string and with the cancellation
            // support taken from its metadata.
            foreach (var cmd in m_AutoCommands)
                m_CmdMan.RegisterCommand(new CommandRegistration(cmd.Value, string.Empty, cmd.Metadata.SupportsCancellation));
            m_Trace.TraceInformation("auto registered commands:\n{0}", string.Join(Environment.NewLine, m_AutoCommands.Select(x => x.Value.Name)));

            foreach (var mdef in m_AutoMenus)
            {
                // A menu part whose MenuType is none of these three cases is not added to any
                // menu.
                switch (mdef.Metadata.MenuType)
                {
                    case MenuType.Main: MainMenu.Add(mdef.Value); break;
                    case MenuType.Ribbon: RibbonMenu.Add(mdef.Value); break;
                    case MenuType.Context: ContextMenu.Add(mdef.Value); break;
                }
            }
            m_Trace.TraceInformation("auto registered menus:\n{0}", string.Join(Environment.NewLine, m_AutoMenus.Select(x => x.Value.ToString())));

            var cmdable = new Commandable();
            foreach (var cmd in m_CommandImplementations)
                cmdable.m_Commands.Add(cmd.Value);
            m_Trace.TraceInformation("auto registered command implementations:\n{0}", string.Join(Environment.NewLine, m_CommandImplementations.Select(x => x.Value.ToString())));
            // The cached lookup for the wrapper is added as a child of the modules lookup.
            m_LookupMan.ModulesLookup.AddChild(m_LookupMan.GetLookup(cmdable, useCached: true));

            // Reading Value makes MEF create each exported subscription object. The result is not
            // stored.
            foreach (var ev in m_EventSubscriptions)
            {
                var disp = ev.Value;
            }

            // First throws if no generic, non-public instance method with this name exists.
            var method = GetType().GetMethods(BindingFlags.Instance|BindingFlags.NonPublic).First(x => x.Name == nameof(SetupLookupAction) && x.IsGenericMethod);
            foreach (var ev in m_LookupActions)
            {
                var action = ev.Value;
                var actionType = action.GetType();
                // Only actions whose runtime type is a closed LookupAction<T> are bound. Any other
                // object is skipped silently.
                if (!actionType.IsGenericType)
                    continue;

                if (actionType.GetGenericTypeDefinition() != typeof(LookupAction<>))
                    continue;

                if (method == null)
                    continue;

                // The method is closed over the action's type argument. For example, a
                // LookupAction<string> becomes SetupLookupAction<string>, which subscribes with
                // Subscribe<string>.
                var genericMethod = method.MakeGenericMethod(actionType.GetGenericArguments()[0]);

                var subToken = genericMethod.Invoke(this, new[] { ev.Metadata.Key, ev.Metadata.Id, action });
                m_LookupActionSubscriptions.Add(subToken);
            }

            foreach (var task in m_Tasks)
            {
                // The task delegate is wrapped together with its metadata id, serialized flag,
                // dependencies and the file and line recorded in the metadata.
                var tdef = new TaskDefinition(
                    task.Value, 
                    task.Metadata.Id,
                    task.Metadata.Serialized,
                    task.Metadata.DependsOn,
                    task.Metadata.File,
                    task.Metadata.Line);
                m_TaskMan.RegisterTask(tdef);
            }
            foreach (var bundle in m_Bundles)
                m_TaskMan.RegisterBundle(bundle.Value);


            // Replaces the whole Modes array. Duplicate mode identities are removed by their
            // equality.
            GlobalContext.ModeManager.Modes = m_EditingModes.Select(lmode => lmode.Value).Distinct().ToArray();


            AutoRegisterItems();
        }

        private void AutoRegisterItems()
        {
            // ItemType is a nested sequence that is flattened and deduplicated. For example, [[A,
            // B], [B]] gives A and B, and each of them gets this chunk once.
            foreach (var itemsDefs in m_AutoItems)
                foreach (var item in itemsDefs.Metadata.ItemType.SelectMany(x => x).Distinct())
                    DefinitionManager.Current.AddMetadataForItem(item, itemsDefs.Value);

            // Chunks that are not PropertyDefinitionBase are skipped.
            foreach (PropertyDefinitionBase pdef in m_PAutoItems.Select(x => x.Value).OfType<PropertyDefinitionBase>().Distinct())
            {
                // The object cast forces a reference comparison, so only definitions whose
                // BaseProperty is the definition itself are added as global metadata.
                if ((object)pdef.BaseProperty == pdef)
                    DefinitionManager.Current.AddGlobalMetadata(pdef);
            }
        }

        private IDisposable SetupLookupAction<T>(string key, string id, LookupAction<T> action)
        {
            // The typed action is adapted to the delegate that Subscribe expects. The returned
            // IDisposable is the token stored by AutoRegister.
            return GlobalContext.LookupManager.GlobalLookup.Subscribe<T>(key, delegate(IEnumerable<T> data, NotifyCollectionChangedEventArgs args)
            {
                action(data, args);
            });
        }
    }
}
