/*
 * Provides one shared, lazily created manager for graphic HMI templates, filled on construction
 * from the global composition container with imported page resolutions, template fonts and
 * combinable link properties. It answers font lookups through two caches and resolution checks
 * against the imported definitions. It also queries the solution's template items, which
 * GetTemplatesForGadget narrows by the gadget's parent template type and orders so exact reference
 * matches come first. The static traversers walk from a template to its pages, from a page to its
 * gadgets, and from a gadget to its referenced template. SerializeTemplate packs a template's
 * pages for saving, and RestoreGraphicalTemplateDocument replaces a document's pages on the
 * command or UI context and rewrites its stream file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using ItemPropertyExtensions = RALROVO.Core.Extensions.ItemPropertyExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	/// <summary>
	/// Manager for graphic templates. Similar to <see cref="HmiTemplateManager"/>.
	/// </summary>
	public class HmiGraphicTemplateManager
	{
		/// <summary>
		/// Contract names under which fonts and combinable link properties are exported; the two
		/// ImportMany fields below use them, so exports must use exactly these strings.
		/// </summary>
		public const string GraphicTemplateFontExportKey = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicTemplateFont";
		public const string TemplateGadgetCombinableLinkPropertiesExportKey = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.TemplateGadgetCombinableLinkProperties";

		/// <summary>
		/// Filled by ComposeParts in the private constructor, so the fields are populated before
		/// any instance is handed out through Current.
		/// </summary>
		[ImportMany]
		private Lazy<GraphicEditorPageResolutionDefinition>[] m_ResolutionDefinitions;

		[ImportMany(GraphicTemplateFontExportKey)]
		private Lazy<FontFamily>[] m_FontFamilyDefinitions;

		[ImportMany(TemplateGadgetCombinableLinkPropertiesExportKey)]
		private Lazy<PropertyDefinitionBase>[] m_TemplateGadgetCombinableLinkProperties;



		/// <summary>
		/// All resolution definitions defined using MEF attribute <see cref="GraphicEditorPageResolutionDefinitionExportAttribute"/>.
		/// </summary>
		public IEnumerable<GraphicEditorPageResolutionDefinition> DefinedResolutions
		{
			// Reads Value of every import on each call, which creates each definition on first
			// access, and returns a fresh array each time; unlike the fonts, nothing is cached.
			get { return m_ResolutionDefinitions.Select(import => import.Value).ToArray(); }
		}

		/// <summary>
		/// All object templates containing the object definitions exported using MEF attribute <see cref="GraphicTemplateFontExportAttribute"/>.
		/// </summary>
		public IEnumerable<FontFamily> FontFamilyDefinitions
		{
			get
			{
				// The array is built on first access and reused afterwards, so fonts exported
				// after that point are not picked up.
				if(m_FontFamilyDefinitionsCache == null)
					m_FontFamilyDefinitionsCache = m_FontFamilyDefinitions.Select(import => import.Value).ToArray();
				return m_FontFamilyDefinitionsCache;
			}
		}
		/// <summary>
		/// Keyed by the exact requested name with the default case-sensitive comparer, while the
		/// search is case-insensitive; "Arial" and "arial" therefore get separate entries that
		/// resolve to the same imported family.
		/// </summary>
		private Dictionary<string, FontFamily> m_FontFamilyCache = new Dictionary<string, FontFamily>();
		private IEnumerable<FontFamily> m_FontFamilyDefinitionsCache = null;
		private IEnumerable<string> m_FontFamilyNamesCache = null;
		public IEnumerable<string> FontFamilyNames
		{
			get
			{
				if (m_FontFamilyNamesCache == null)
					m_FontFamilyNamesCache = FontFamilyDefinitions.Select(f => { return f.FamilyNames.Values.First(); }).OrderBy((n) => { return n; }).ToArray();
				return m_FontFamilyNamesCache;
			}
		}

		/// <summary>
		/// All properties exported with the given compose meta data specified in <see cref="TemplateGadgetCombinableLinkPropertiesExportKey"/>. This property can be used find all combinable properties that can be combined on custom gadgets.
		/// </summary>
		public IEnumerable<PropertyDefinitionBase> TemplateGadgetCombinableLinkProperties
		{
			// Not materialized: each enumeration reads Value again from the lazy imports.
			get { return m_TemplateGadgetCombinableLinkProperties.Select(l => l.Value); }
		}

		/// <summary>
		/// Resolves a font by name: the first imported family with any name matching
		/// case-insensitively wins, otherwise WPF builds a family from the name. Either result is
		/// cached, so repeated calls return the same instance.
		/// </summary>
		public FontFamily GetFontFamily(string name)
		{
			// Locking makes the contains check, the search and the Add one step, so two threads
			// asking for the same new name cannot both add it.
			lock(this)
			{
				if (!m_FontFamilyCache.ContainsKey(name))
				{
					FontFamily family = FontFamilyDefinitions.Where(f => f.FamilyNames.Values.Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
					if (family == null)
						family = new FontFamily(name);
					m_FontFamilyCache.Add(name, family);
				}
				return m_FontFamilyCache[name];
			}
		}

		/// <summary>
		/// A null or editable resolution maps to Custom, and so does a fixed one that no defined
		/// resolution accepts as equal.
		/// </summary>
		public GraphicEditorPageResolutionDefinition GetDefinedResolution(GraphicEditorPageResolution res)
		{
			if (res == null || res.Editable)
				return GraphicEditorPageResolutionDefinition.Custom;
			return DefinedResolutions.FirstOrDefault(defined => defined.Equals(res)) ?? GraphicEditorPageResolutionDefinition.Custom;
		}

		public bool MatchesPredefinedResolution(int width, int height)
		{
			// Only fixed definitions count: 800x480 matches only if a non-editable definition has
			// exactly that width and height.
			return DefinedResolutions.Any(defined => !defined.Editable && defined.Width == width && defined.Height == height);
		}

		#region Constructor
		/// <summary>
		/// Constructor of the singleton class.
		/// </summary>
		private HmiGraphicTemplateManager()
		{
			// Composition is done under the shared composition lock so it does not overlap other
			// compositions that take the same lock.
			lock(CompositionLock.Locker)
				GlobalContext.Container.ComposeParts(this);
		}

		/// <summary>
		/// With the true flag, Lazy runs the constructor at most once, even when several threads
		/// read Current at the same time.
		/// </summary>
		private static readonly Lazy<HmiGraphicTemplateManager> m_Current = new Lazy<HmiGraphicTemplateManager>(() => { return new HmiGraphicTemplateManager(); }, true);

		/// <summary>
		/// Currently active instance.
		/// </summary>
		public static HmiGraphicTemplateManager Current
		{
			get { return m_Current.Value; }
		}
		#endregion

		#region Template Lookup
		/// <summary>
		/// Determines all templates for this library manager.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Item> GetTemplates()
		{
			// A deferred query over the global "solution_items" lookup; it is evaluated again on
			// every enumeration, so it follows changes to the solution.
			return GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("hmi_graphic_template");
		}

		/// <summary>
		/// Determines all templates matching the requested type.
		/// </summary>
		/// <param name="type">The type to search templates for.</param>
		/// <returns>An enumeration of templates found in the solution.</returns>
		public IEnumerable<Item> GetTemplates(HmiTemplateType type)
		{
			return GetTemplates().Where(template => HmiGraphicTemplateItemProperties.TypeProperty.Get(template) == type);
		}

		/// <summary>
		/// Determines all templates matching the given types.
		/// </summary>
		/// <param name="types"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the passed enumeration is null or empty.</exception>
		public IEnumerable<Item> GetTemplates(params HmiTemplateType[] types)
		{
			// An empty or null list is rejected rather than producing an empty result; a call with
			// no arguments binds to the parameterless overload instead of this one.
			if (types == null || types.Length == 0)
				throw new ArgumentOutOfRangeException(nameof(types));
			return GetTemplates().Where(template => types.Contains(HmiGraphicTemplateItemProperties.TypeProperty.Get(template)));
		}

		/// <summary>
		/// Gets all templates compatible to a specified gadget. This includes page templates, too.
		/// </summary>
		/// <param name="gadget"></param>
		/// <returns></returns>
		public IEnumerable<Item> GetTemplatesForGadget(GadgetBase gadget)
		{
			// Templates are found through the gadget's page and that page's template; without a
			// template type nothing is compatible.
			if(gadget == null)
				return Array.Empty<Item>();

			// Stays at the zero value when the gadget has no page or the page has no template, and
			// the check below then returns an empty result.
			HmiTemplateType parentTemplateType = default(HmiTemplateType);
			Item parentTemplateItem = null;
			GraphicEditorPageBase parentPage = gadget.ParentPage;
			if (parentPage != null)
			{
				HmiGraphicTemplate parentTemplate = parentPage.ParentTemplate;
				if (parentTemplate != null)
				{
					parentTemplateType = parentTemplate.TemplateType;
					parentTemplateItem = parentTemplate?.ParentItem;
				}
			}
			if (parentTemplateType == 0)
				return Array.Empty<Item>();

			// The gadget's variable link decides both the reference an exactly matching template
			// must have and which inner template types are allowed at all.
			HmiLinkBase variable = GadgetProperties.VariableProperty.Get(gadget);
			IDeferredReference expectedDef = HmiTemplateManager.GetExpectedAssociatedReference(variable);
			Func<HmiTemplateType, bool> typeFilter = HmiTemplateManager.CreateInnerTemplateTypeFilter(variable);

			// Two buffers keep exact matches ahead of the rest while preserving solution order
			// inside each group.
			List<Item> exactMatchingBuffer = new List<Item>();
			List<Item> nonMatchingBuffer = new List<Item>();
			foreach (Item item in GetTemplates())
			{
				HmiTemplateType type = HmiGraphicTemplateItemProperties.TypeProperty.Get(item);
				if (typeFilter(type))
				{
					bool doAdd = false;
					// we need to check if the page template would be compatible for page templates. otherwise we need to do the other check as well (see below)
					switch (parentTemplateType)
					{

						// Terminal and PLC parents accept function block and program templates;
						// any parent type not listed leaves doAdd false.
						case HmiTemplateType.Terminal:
						case HmiTemplateType.PLC:
							// this means: function block templates and program templates are compatible to gadgets
							if (type == HmiTemplateType.Functionblock || type == HmiTemplateType.Program)
								doAdd = true;
							break;
						// A program parent, like a function block parent, accepts only function
						// block templates.
						case HmiTemplateType.Program:
							doAdd = type == HmiTemplateType.Functionblock;
							break;
						case HmiTemplateType.Functionblock:
							doAdd = type == HmiTemplateType.Functionblock;
							break;
						case HmiTemplateType.UserDataset:
							// only user datasets with a binding to the same dataset
							if (type == HmiTemplateType.UserDataset)
							{
								// Both templates must reference the same user dataset; a parent
								// without one yields null, which the ?? turns into false.
								ItemReference refUserDateset = HmiGraphicTemplateItemProperties.AssociatedUserDatasetProperty.Get(item);
								doAdd = HmiGraphicTemplateItemProperties.AssociatedUserDatasetProperty.Get(parentTemplateItem)?.Equals(refUserDateset) ?? false;
							}
							break;
					}

					// special consideration for page templates as allowed template
					if(doAdd && parentTemplateItem != item)
					{
						// check if it is exactly matching
						if (expectedDef != null && expectedDef.Equals(GetAssociatedReference(item, type)))
							exactMatchingBuffer.Add(item);
						else
							nonMatchingBuffer.Add(item);
					}
				}
			}
			// Non-matching templates follow the exact ones: with solution order A (exact), B
			// (other), C (exact), the result is A, C, B.
			exactMatchingBuffer.AddRange(nonMatchingBuffer);
			return exactMatchingBuffer;
		}

		/// <summary>
		/// Picks the association property that matches the template type; user dataset and unknown
		/// types give null and can never count as exact matches.
		/// </summary>
		private IDeferredReference GetAssociatedReference(Item templateItem, HmiTemplateType templateType)
		{
			switch (templateType)
			{
				case HmiTemplateType.Functionblock:
					return HmiGraphicTemplateItemProperties.AssociatedFunctionBlockProperty.Get(templateItem);
				case HmiTemplateType.Program:
					return HmiGraphicTemplateItemProperties.AssociatedProgramProperty.Get(templateItem);
				case HmiTemplateType.PLC:
					return HmiGraphicTemplateItemProperties.AssociatedPlcProperty.Get(templateItem);
				case HmiTemplateType.Terminal:
					return HmiGraphicTemplateItemProperties.AssociatedTerminalProperty.Get(templateItem);
				default:
					return null;
			}
		}
		#endregion

		#region Traversers
		/// <summary>
		/// Traverser to find all children in an <see cref="HmiGraphicTemplate"/>.
		/// </summary>
		/// <param name="template"></param>
		/// <returns></returns>
		public static IEnumerable<object> HmiGraphicTemplateTraverser(HmiGraphicTemplate template)
		{
			// Being an iterator, the null check runs only when enumeration starts, and a null
			// template gives an empty sequence.
			if(template == null)
				yield break;
			foreach (GraphicEditorPageBase page in template.EditorPages)
				yield return page;
		}

		/// <summary>
		/// Traverser to find all children in a <see cref="GraphicEditorPage"/>.
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public static IEnumerable<object> GraphicalEditorPageTraverser(GraphicEditorPage page)
		{
			if (page == null)
				yield break;
			foreach (GadgetBase gadget in page.Gadgets)
				yield return gadget;
		}

		/// <summary>
		/// Traverser to find all referenced templates in a <see cref="GadgetBase"/> in an <see cref="HmiGraphicTemplate"/>.
		/// </summary>
		/// <param name="gadget"></param>
		/// <returns></returns>
		public static IEnumerable<IHmiTemplate> GadgetToReferencedTemplateExtractor(GadgetBase gadget)
		{
			// IsDefinedFor is checked before Get, so gadgets without a template property yield
			// nothing instead of reaching the property.
			if (gadget == null || !GadgetProperties.TemplateProperty.IsDefinedFor(gadget))
				yield break;

			GraphicTemplateLink link = GadgetProperties.TemplateProperty.Get(gadget);
			if (link != null)
			{
				IHmiTemplate template = link.Template;
				if (template != null)
					yield return template;
			}
		}
		#endregion

		#region Load&Save

		/// <summary>
		/// Packs the pages as serializer objects and adds the template info that HmiTemplateManager
		/// extracts for this single template; a null template gives null.
		/// </summary>
		public static IRalrovoSerializable SerializeTemplate(HmiGraphicTemplate template)
		{
			if(template == null)
				return null;
			HmiGraphicTemplateSerializer serializer = new HmiGraphicTemplateSerializer(template);
			if(template.EditorPages != null)
				serializer.Objects.AddRange(template.EditorPages);
			serializer.TemplateInformations.AddRange(HmiTemplateManager.Current.ExtractTemplateInfo(new HmiGraphicTemplate[] { template }));
			return serializer;
		}

		/// <summary>
		/// As async void, callers cannot await it and the restore finishes later. With a command
		/// context it continues attached to that context; otherwise the work is posted to the
		/// current synchronization context or the UI context.
		/// </summary>
		internal static async void RestoreGraphicalTemplateDocument(HmiGraphicTemplateSerializer hmiGraphicTemplateSerializer, Item newItem, Item hmiProject)
		{
			HmiGraphicTemplate document = newItem.GetDocument() as HmiGraphicTemplate;
			if (document == null)
				return;

			CommandContext ctx = CommandContext.Current;
			if(ctx != null)
			{
				await ctx.AttachConfigureAwait();
				RestoreGraphicalTemplateDocumentImpl(hmiGraphicTemplateSerializer, newItem, hmiProject, document);
			}
			else
				(SynchronizationContext.Current ?? GlobalContext.UIContext).PostInContext((state) => RestoreGraphicalTemplateDocumentImpl(hmiGraphicTemplateSerializer, newItem, hmiProject, document));
		}

		/// <summary>
		/// Replaces the document's pages with the deserialized ones and then rewrites the
		/// document's stream file from the restored document.
		/// </summary>
		private static void RestoreGraphicalTemplateDocumentImpl(HmiGraphicTemplateSerializer hmiGraphicTemplateSerializer, Item newItem, Item hmiProject, HmiGraphicTemplate document)
		{
			// Undo is off while pages are cleared and re-added, so the restore is not recorded as
			// undoable edits; it is re-enabled before saving.
			document.DisableUndo();

			// clear current pages
			while (document.EditorPages.Count > 0)
				document.EditorPages.RemoveAt(0);

			// add
			document.EditorPages.AddRange(hmiGraphicTemplateSerializer.Objects.OfType<GraphicEditorPageBase>());
			if (hmiGraphicTemplateSerializer.Resources != null)
				hmiGraphicTemplateSerializer.Resources.Any();
			if (hmiGraphicTemplateSerializer.TemplateInformations != null)
				hmiGraphicTemplateSerializer.TemplateInformations.Any();

			document.EnableUndo();

			// write down the stream
			FileAccessLock.PerformActionSafe(new DirectoryInfo(SaveCommandContract.GetNearestDefinitionStreamDirectory(hmiProject)).GetFileInfo(ItemProperties.DocumentStreamPathProperty.Get(newItem)), (fs) =>
			{
				// Writing happens only when a stream is supplied.
				if (fs != null)
				{
					// Truncating and rewinding makes the stored document replace the old file
					// content entirely instead of overlaying it.
					fs.SetLength(0);
					fs.Position = 0;
					document.StoreTo(fs);
				}
			}, FileMode.Create);
			// Once the stream has been written, a recorded file-not-found load error is cleared;
			// other load exceptions are kept.
			if (ItemProperties.LoadExceptionProperty.Get(document) is FileNotFoundException)
				ItemProperties.LoadExceptionProperty.Set(document, null);
		}
		#endregion

		/// <summary>
		/// Builds the variable dialog root from the template's associated PLC, terminal, program,
		/// function block or user dataset according to its type; any other type gives null.
		/// </summary>
		public IDialogItemWrapperWithChildren CreateHmiVariableDialogRoot(Item template, Func<IDialogItemWrapper, bool> variableFilter)
		{
			switch (HmiGraphicTemplateItemProperties.TypeProperty.Get(template))
			{
				case HmiTemplateType.PLC:
					return VariableDialogManager.Current.BuildCategoricalVariableTreeForController(HmiGraphicTemplateItemProperties.AssociatedPlcProperty.Get(template), variableFilter);
				case HmiTemplateType.Terminal:
					return VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(HmiGraphicTemplateItemProperties.AssociatedTerminalProperty.Get(template), variableFilter);
				case HmiTemplateType.Program:
					return VariableDialogManager.Current.BuildVariableTreeForProgram(HmiGraphicTemplateItemProperties.AssociatedProgramProperty.Get(template), null, variableFilter);
				case HmiTemplateType.Functionblock:
					return VariableDialogManager.Current.BuildVariableTreeForFunctionBlock(HmiGraphicTemplateItemProperties.AssociatedFunctionBlockProperty.Get(template), variableFilter);
				case HmiTemplateType.UserDataset:
					return VariableDialogManagerHmi.Instance.BuildVariableTreeForUserDataset(HmiGraphicTemplateItemProperties.AssociatedUserDatasetProperty.Get(template), variableFilter);
				default:
					return null;
			}
		}
	}
}
