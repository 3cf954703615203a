/*
 * Static event subscriptions for the HMI graphic editor, held in fields marked EventSubscription.
 * Each solution load recreates two subscriptions that unset and refresh graphic properties on
 * controllers and terminals when their hardware capabilities change, and solution close disposes
 * them. Other handlers do three jobs. Template errors are cleared when compilation starts.
 * Resource folders and default image items are created when an hmi_project item is added. A
 * template header height change made outside its document's context gets an empty undo entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.UndoRedo;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	internal static class SolutionEventHandlers
	{ 

		/// <summary>
		/// Null until a solution loads; only the SolutionLoaded handler creates or replaces it, and
		/// SolutionClosed disposes it.
		/// </summary>
		[EventSubscription]
		private static IDisposable m_HwCapabilitiesPropertyChanged;
		[EventSubscription]
		private static IDisposable m_HwCapabilitiesChanged;

		private static IDisposable CreateHwCapabilitiesSubscription()
		{
			return Events.HwEvents.HWCapabilitiesChanged.Subscribe(delegate(Item target)
			{
				ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(target);
				// A capability value of 0 unsets both properties; null capabilities leave them as
				// they are.
				if (capabilities != null && capabilities.TryGetValue<Int32>("capabilities.hmi.graphicaldisplay.available", 0) == 0)
				{
					GraphicProperties.DefinitionPath.Set(target, PropertyDefinitionBase.UnsetValue);
					GraphicProperties.DeviceTemplate.Set(target, PropertyDefinitionBase.UnsetValue);
				}
				// These refreshes run whether or not the values were unset, so every capability
				// event refreshes all four properties.
				GraphicProperties.DefinitionPath.Refresh(target);
				GraphicProperties.DeviceTemplate.Refresh(target);
				GraphicProperties.IgnorePageLimitProperty.Refresh(target);
				GraphicProperties.IgnoreGadgetLimitProperty.Refresh(target);
			}, ThreadOption.UIThread, target => target.IsItem("controller") || target.IsItem("terminal"));
		}

		private static IDisposable CreateHwCapabilitiesPropertySubscription()
		{
			// Reacts when HwCapabilities itself changes as a property on a controller or terminal;
			// unlike the handler above, it refreshes only DefinitionPath and DeviceTemplate.
			return ApplicationModel.Definitions.Events.ApplicationEvents.PropertyChangedEvent.Subscribe(delegate(ValueTuple<object, PropertyDefinitionBase> tuple)
			{
				object item = tuple.Item1;
				// As in the capabilities-changed handler, null capabilities leave the values as
				// they are.
				ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(item);
				if (capabilities != null && capabilities.TryGetValue<int>("capabilities.hmi.graphicaldisplay.available", 0) == 0)
				{
					GraphicProperties.DefinitionPath.Set(item, PropertyDefinitionBase.UnsetValue);
					GraphicProperties.DeviceTemplate.Set(item, PropertyDefinitionBase.UnsetValue);
				}
				GraphicProperties.DefinitionPath.Refresh(item);
				GraphicProperties.DeviceTemplate.Refresh(item);
			}, ThreadOption.UIThread, tuple =>
			{
				PropertyDefinitionBase hwCapabilities = TerminalProperties.HwCapabilities;
				if (tuple.Item1.IsItem("controller") && tuple.Item2 == hwCapabilities)
				{
					return true;
				}
				return tuple.Item1.IsItem("terminal") && tuple.Item2 == hwCapabilities;
			});
		}

		[EventSubscription]
		private readonly static IDisposable m_CompilationStartedEventSubscription = BuildEvents.CompilationStartedEvent.Subscribe(delegate(Item[] target)
		{
			// Clears errors and warnings on every hmi_graphic_template document in the solution,
			// whatever items the event passes.
			List<Item> list = (from item in GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("hmi_graphic_template").OfType<Item>()
			select item).ToList<Item>();
			for (int i = 0; i < list.Count; i++)
			{
				HmiGraphicTemplate hmiGraphicTemplate = list[i].GetDocument() as HmiGraphicTemplate;
				if (hmiGraphicTemplate != null)
				{
					hmiGraphicTemplate.ClearErrorsAndWarnings();
				}
			}
		}, ThreadOption.UIThread, null);

		[EventSubscription]
		public readonly static IDisposable m_HmiProjectLoadedEvent = SolutionEvents.ItemAddedEvent.Subscribe(delegate(Item x)
		{
			// Searches all descendants for an existing resources root, so the root and its Default
			// Images folder are created only when missing, as non-removable items with translated
			// names.
			Item hmiModels = x.Descendants().FirstOrDefault((object key) => key.IsItem("hmi_resources_root_directory")) as Item;
			if (hmiModels == null)
			{
				hmiModels = (Factory.Current.Create("hmi_resources_root_directory", new object[]
				{
					ItemProperties.NameProperty,
					GT._("Resources"),
					ItemProperties.NotRemovableProperty,
					true
				}) as Item);
				x.Children.Add(hmiModels);
			}
			object hmiDefaultImagesFolder = hmiModels.Children.WhereIsItem("hmi_resources_default_directory").FirstOrDefault<object>();
			if (hmiDefaultImagesFolder == null)
			{
				hmiDefaultImagesFolder = Factory.Current.Create("hmi_resources_default_directory", new object[]
				{
					ItemProperties.NameProperty,
					GT._("Default Images"),
					ItemProperties.NotRemovableProperty,
					true
				});
				hmiModels.Children.Add(hmiDefaultImagesFolder);
			}
			// ToList iterates over a copy of the default image list; each image is passed with the
			// resources root as its parent.
			foreach (HmiDefaultImageResource image in HmiResourcesManager.Current.DefaultImages.ToList<HmiDefaultImageResource>())
			{
				HmiResourcesManager.Current.GetCreateDefaultImageItem(image, hmiModels);
			}
		}, ThreadOption.UIThread, (Item x) => x.IsItem("hmi_project"));

		[EventSubscription]
		private readonly static IDisposable m_SolutionClosedEvent = SolutionEvents.SolutionClosedEvent.Subscribe(delegate(SolutionDocument target)
		{
			// The null checks let a close arrive without a prior load, or twice in a row, without
			// disposing twice.
			if (m_HwCapabilitiesChanged != null)
			{
				m_HwCapabilitiesChanged.Dispose();
				m_HwCapabilitiesChanged = null;
			}
			if (m_HwCapabilitiesPropertyChanged != null)
			{
				m_HwCapabilitiesPropertyChanged.Dispose();
				m_HwCapabilitiesPropertyChanged = null;
			}
		}, ThreadOption.UIThread, null);

		[EventSubscription]
		private readonly static IDisposable m_SolutionLoadedEvent = SolutionEvents.SolutionLoadedEvent.Subscribe(delegate(SolutionDocument target)
		{
			// Disposing before recreating keeps at most one pair of capability subscriptions alive
			// across repeated loads.
			if (m_HwCapabilitiesChanged != null)
			{
				m_HwCapabilitiesChanged.Dispose();
				m_HwCapabilitiesChanged = null;
			}
			if (m_HwCapabilitiesPropertyChanged != null)
			{
				m_HwCapabilitiesPropertyChanged.Dispose();
				m_HwCapabilitiesPropertyChanged = null;
			}
			m_HwCapabilitiesChanged = CreateHwCapabilitiesSubscription();
			m_HwCapabilitiesPropertyChanged = CreateHwCapabilitiesPropertySubscription();
		}, ThreadOption.UIThread, null);

		[EventSubscription]
		private readonly static IDisposable m_GraphicEditorHeaderUndoRedoWorkaround = ApplicationModel.Definitions.Events.ApplicationEvents.PropertyChangedEvent.Subscribe(delegate(ValueTuple<object, PropertyDefinitionBase> tuple)
		{
			// Runs on the publishing thread, during the change itself. It returns early when the
			// item has no context, while the Open command is active, or during undo or redo in
			// either context.
			IDocumentContext currentContext = tuple.Item1?.GetContext();
			if (currentContext == null)
			{
				return;
			}
			if (RALROVO.ApplicationModel.Infrastructure.CommandExtensions.IsActive(ApplicationModel.Definitions.Commands.BaseCommands.Open) || currentContext.IsPerformingUndoRedo())
			{
				return;
			}
			IDocumentContext context = tuple.Item1.GetDocument()?.GetContext();
			if (context == null)
			{
				return;
			}
			// When the item's context is its document's context, nothing is added; only a change
			// made through a different context goes on.
			if (context == currentContext)
			{
				return;
			}
			if (context.IsPerformingUndoRedo())
			{
				return;
			}
			UndoManager undoManager = context.UndoManager;
			if (undoManager == null)
			{
				return;
			}
			(context as IUndoTransactionDocumentContext)?.TransactionTreatment();
			undoManager.AddUndoItem(new DelegatedUndoItem(new Action(SolutionEventHandlers.EmptyUndoAction), new Action(SolutionEventHandlers.EmptyRedoAction)));
		}, ThreadOption.PublisherThread, (ValueTuple<object, PropertyDefinitionBase> tuple) => tuple.Item2 == HmiGraphicTemplateItemProperties.HeaderHeightPctProperty && tuple.Item1.IsItem("hmi_graphic_template"));

		/// <summary>
		/// No-op actions for that placeholder entry; undoing or redoing it changes nothing.
		/// </summary>
		private static void EmptyRedoAction()
		{
		}

		private static void EmptyUndoAction()
		{
		}
	}
}
