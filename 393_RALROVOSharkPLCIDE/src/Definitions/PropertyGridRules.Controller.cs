/*
 * Supplies property-grid rules for "controller" and "terminal" items that shape two web editor
 * properties, the definition directory and the device template. A directory chosen in a folder
 * dialog is stored relative to the item's nearest definition stream directory. Setting, choosing
 * or resetting the directory also clears the device template. Choosing a template stores it in
 * export info and derives the directory from the template's working directory, or clears the
 * directory when no template resolves. Both properties are shown only when the hardware
 * capabilities report web HMI as available, and every other property gets empty rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Type;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.Common;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.Controls.Wpf;
using static RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class PropertyGridRulesControllerWebEditor
	{
		/// <summary>
		/// Holds the generator instance; the attributes tie it to both the "controller" and
		/// "terminal" definitions.
		/// </summary>
		[ItemDefinition]
		[Definition(new string[] {"controller"})]
		[Definition(new string[] {"terminal"})]
		static SimplePropertyGridPart m_Controller_WebEditorRules = new Controller_WebEditorPropertyGenerator();

		public class Controller_WebEditorPropertyGenerator : SimplePropertyGridRulesGenerator
		{
			/// <summary>
			/// Finds an Item matching key by starting at o and climbing through parent targets. If
			/// nothing matches, it returns whatever the last unwrapped target was as an Item, which
			/// may not satisfy key or may be null, so callers must check the result.
			/// </summary>
			internal Item FindParent(object o, string key)
			{
				object[] targets = UnwrapTarget(o);

				// Takes the shortcut when the first unwrapped target of o already matches key.
				if (targets != null && targets.Length > 0 && targets[0] != null && targets[0] is Item && targets[0].IsItem(key))
				{
					return targets[0] as Item;
				}

				Item requestedParent = null;

				Tuple<PropertyDefinitionBase, object> p = null;

				do
				{
					// The first pass unwraps o itself; later passes unwrap the parent target found
					// in the previous pass.
					var tatgets = UnwrapTarget(p != null ? p.Item2 : o);

					if (tatgets != null && tatgets.Length > 0 && tatgets[0] != null)
					{
						requestedParent = tatgets[0] as Item;

						if (requestedParent != null && requestedParent.IsItem(key))
						{
							break;
						}
					}
					// The next step resolves the parent of the current parent target, so each pass
					// climbs one level; the loop ends when no parent target is left.
					p = TryGetParentTarget(p != null ? p.Item2 : o);
				}
				while (p != null);

				return requestedParent;
			}

			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop,
				object targetSource, object target)
			{
				// Rules for the definition directory: a free-text setter, a folder dialog and a
				// reset button, each of which clears the device template.
				if (prop.Equals(SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory))
				{
					return new SimplePropertyGridRules<string>()
					{
						Setter = (obj, value) =>
						{
							// A hand-typed value is stored exactly as entered, with no
							// relative-path conversion.
							SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, value);

							//Smazat informace o šabloně na portovaném zařízení
							SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Set(obj, null);

						},
						VisibilityPredicate = WebAvailablePredicate,
						View = new ResetPropertyViewWrapper<string>(
							new OpenDialogPropertyViewWrapper<string>(
								new SimplePropertyView<string>(target, prop),
								new FolderBrowserDialog(),
								(dialog, obj) =>
								{
									try
									{
										// Both URIs get a trailing separator so the relative URI
										// covers whole folders. For example, a base of C:\proj and
										// a selection of C:\proj\web\site give "web/site/", which
										// after unescaping and slash conversion is stored as
										// "web\site\".
										var projectPath = new Uri(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(obj) + Path.DirectorySeparatorChar);
										var selectedDirectory = new Uri(((FolderBrowserDialog)dialog).FolderPath + Path.DirectorySeparatorChar);

										var rel = Uri.UnescapeDataString(projectPath.MakeRelativeUri(selectedDirectory).OriginalString).Replace("/", "\\");

										SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, rel);
									}
									catch
									{
										// If either URI cannot be built or made relative, the
										// absolute folder path is stored instead.
										SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, ((FolderBrowserDialog)dialog).FolderPath);
									}

									//Smazat informace o šabloně na portovaném zařízení
									SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Set(obj, null);
								}), obj => 
								{
									// Reset clears both properties, so no template link is left
									// without its directory.
									SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, null);

									//Smazat informace o šabloně na portovaném zařízení
									SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Set(obj, null);
								})
					};
				}

				// Rules for the device template: a dropdown of templates matching the item type,
				// whose setter also rewrites the definition directory.
				if (prop.Equals(SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate))
				{
					return new SimplePropertyGridRules<TemplateLinkView>
					{
						Setter = (obj, value) =>
						{
							// A null value yields a link built from null, and the directory is
							// then cleared below.
							GraphicTemplateLink templateLink = GraphicTemplateLink.Create(value?.WrappedItem);

							// The new export info is built from the currently stored one and then
							// given the new target link.
							HmiGraphicTemplateExportInfo exportInfo = new HmiGraphicTemplateExportInfo(SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Get(obj));

							HmiGraphicTemplateExportInfoProperties.TargetTemplateLink.Set(exportInfo, templateLink);

							SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Set(obj, exportInfo);

							if (obj is Item)
							{
								var template = templateLink?.Template as HmiGraphicTemplate;

								// With no resolvable template there is no working directory to
								// point at, so the directory is cleared.
								if (template == null)
								{
									SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, null);
									return;
								}

								// Makes the template's working directory relative to the nearest
								// definition stream directory, in the same form as the folder
								// dialog produces.
								string tr = new Uri(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(obj) + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(obj), template.CreateRelativeWorkingDirectoryPath(obj as Item)))).OriginalString;
								string r = Uri.UnescapeDataString(tr).Replace("/", "\\");

								SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, r);
							}
						},
						Getter = (obj) =>
						{
							var exportInfo = SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Get(obj);
							// Shows the stored link's template reference, or nothing when no
							// export info is stored.
							return exportInfo != null ? TemplateLinkView.Create(exportInfo.TargetTemplateLink?.TemplateReference) : null;
						},
						OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
						OptionGenerator = src =>
						{
							// Terminal items list terminal templates and controller items list
							// controller templates. Any other type, or a null source, yields an
							// empty list.
							List<TemplateLinkView> lst = new List<TemplateLinkView>();

							if (src != null)
							{
								Item item = src as Item;

								IEnumerable<Item> templates;

								if (item?.TypeId == "terminal")
								{
									templates = HmiGraphicTemplateManager.Current.GetTemplates(HmiTemplateType.Terminal);
								}
								else if (item?.TypeId == "controller")
								{
									templates = HmiGraphicTemplateManager.Current.GetTemplates(HmiTemplateType.Controller);
								}
								else
								{
									templates = Enumerable.Empty<Item>();
								}

								foreach (Item y in templates)
								{
									lst.Add(TemplateLinkView.Create(y.GetRef()));
								}
							}

							return lst;
						},
						VisibilityPredicate = WebAvailablePredicate,
						SensitivityRefreshAction = SensitivityRefreshAction.BeforeSave,
						Sensitivity = (source, callback) => PropertyGridRulesTemplateLink.CreateTemplateNameSubscription(callback, SolutionModel.ControllerPropertiesWebEditor.DeviceTemplate.Get(source)?.TargetTemplateLink),
						View = new ResetPropertyViewWrapper<TemplateLinkView>(
							new EnumeratedPropertyViewWrapper<TemplateLinkView>(
								new SimplePropertyView<TemplateLinkView>(target, prop)), 
							obj => SolutionModel.ControllerPropertiesWebEditor.DefinitionDirectory.Set(obj, null) )
					};
				}

				return EmptyRules<T>();
			}

			/// <summary>
			/// Visible only for Items whose capability "capabilities.hmi.web.available" is
			/// non-zero; a missing key defaults to 0 and hides the property.
			/// </summary>
			static bool WebAvailablePredicate(object x)
			{
				return x is Item && SolutionModel.TerminalProperties.HwCapabilities.Get(x).TryGetValue<int>("capabilities.hmi.web.available", 0) != 0;
			}
		}
	}
}
