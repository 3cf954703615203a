/*
 * Keeps HMI links and template associations consistent after a refactor. RefactorHmiLinks passes
 * the root chunk to the HMI link manager, unless an earlier task failed or there is no chunk.
 * AssocaitedHmiObjectRefactorImpl rewrites the program or function-block references that template
 * items hold, either after a project rename or after code-unit renames. It returns the HMI
 * projects that contain changed templates.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static class RefactorTaskHmiBase
	{
		public const string RefactorHmiLinksTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorHmiLinksTask";

		[Task(RefactorHmiLinksTask, "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask")]
		private static void RefactorHmiLinks(IEnumerable<Item> units, RefactorChunk rootChunk, IEnumerable<Item> moreUnits)
		{
			if (TaskInstance.Current.SomeFailed() || rootChunk == null)
			{
				return;
			}

			HmiLinkRefactorManager.Current.UpdateHmiLinks(rootChunk);
		}

		/// <summary>
		/// The caller chooses the template item key and the three properties holding the template
		/// type and its associations, so one routine serves several template kinds.
		/// </summary>
		public static IEnumerable<Item> AssocaitedHmiObjectRefactorImpl(RefactorChunk rootChunk, string templateItemKey, PropertyDefinitionBase<HmiTemplateType> typeProperty,
			PropertyDefinitionBase<LibraryElementReference> associatedFunctionBlockProperty, PropertyDefinitionBase<LibraryElementReference> associatedProgramProperty)
		{
			var templates = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem(templateItemKey).OfType<Item>();

			// With no templates there is nothing to rewrite, and an empty array is returned.
			if (!templates.Any())
			{
				return new Item[] { };
			}

			// The set keeps each HMI project once, even when several of its templates change.
			var templatesToSave = new HashSet<Item>();
			bool saveTemplatesWhenNoChanges = true;

			// This is the project-rename path, which runs only when the project chunk really
			// changed.
			if (rootChunk is ProjectRefactorChunk xchunk)
            {
				if (xchunk.Original != null && !xchunk.Original.Equals(xchunk.Refactored))
				{
					string oldName = xchunk.OldName;
					string newName = xchunk.NewName;
					if (!string.Equals(oldName, newName))
					{
						foreach (Item item in templates)
						{
							bool changedSomething = false;
							switch (typeProperty.Get(item))
							{
								case HmiTemplateType.FunctionBlock:
									{
										LibraryElementReference libraryElementReference = associatedFunctionBlockProperty.Get(item);
										// Example: a reference "Pkg.Motor" in module "LibA", with
										// LibA renamed to LibB, becomes ("Pkg.Motor", "LibB").
										// References in other modules are left alone.
										if (libraryElementReference != null && string.Equals(libraryElementReference.ModuleName, oldName))
										{
											LibraryElementReference newReference = LibraryElementReference.Create(libraryElementReference.FullNameIdentifier, newName);
											associatedFunctionBlockProperty.Set(item, newReference);
											changedSomething = true;
										}
										break;
									}
								case HmiTemplateType.Program:
									{
										LibraryElementReference libraryElementReference = associatedProgramProperty.Get(item);
										if (libraryElementReference != null && string.Equals(libraryElementReference.ModuleName, oldName))
										{
											LibraryElementReference newReference = LibraryElementReference.Create(libraryElementReference.FullNameIdentifier, newName);
											associatedProgramProperty.Set(item, newReference);
											changedSomething = true;
										}
										break;
									}
							}
							if (changedSomething)
							{
								// The nearest "hmi_project" ancestor is the one to save. A changed
								// template with no such ancestor is updated but not returned.
								Item hmiProject = item.ParentsFirstOrDefault("hmi_project");
								if (hmiProject != null)
								{
									templatesToSave.Add(hmiProject);
								}
							}
						}
					}
					// Once a changed project chunk is handled, the code-unit pass is skipped, even
					// when the old and new names are equal.
					saveTemplatesWhenNoChanges = false;
				}
			}

			if (saveTemplatesWhenNoChanges)
			{
				// This walks the root chunk and all its descendants, picking only code units whose
				// original differs from the refactored form.
				foreach (CodeUnitRefactorChunk chunk in rootChunk.DescendantsAndSelf().OfType<CodeUnitRefactorChunk>())
				{
					if (chunk.Original != null && !chunk.Original.Equals(chunk.Refactored))
					{
						var projectChunk = chunk.ProjectChunk;
						if (projectChunk != null)
						{
							Item element = projectChunk.Original.Element;
							if (element != null)
							{
								// The owning project's name serves as the module name for both the
								// old and the new reference.
								string vlName = element.GetName();

								var oldCIdentifier = IdentifierHelpers.Parse(chunk.OldFullName).AsCompound();
								var newCIdentifier = IdentifierHelpers.Parse(chunk.FullName).AsCompound();

								// Example: "Pkg.Motor" renamed to "Pkg.Drive" in "LibA" gives the
								// old reference ("Pkg.Motor", "LibA") and the new reference
								// ("Pkg.Drive", "LibA").
								LibraryElementReference libRef = LibraryElementReference.Create(oldCIdentifier, vlName);
								LibraryElementReference newLibRef = LibraryElementReference.Create(newCIdentifier, vlName);

								HmiTemplateType refTypeRef = HmiTemplateType.Undefined;
								// The kind is taken from what the old reference resolves to.
								// Anything other than a program or a function block stays
								// Undefined and rewrites nothing.
								if (libRef.Element is Program)
								{
									refTypeRef = HmiTemplateType.Program;
								}
								else if (libRef.Element is FunctionBlockType)
								{
									refTypeRef = HmiTemplateType.FunctionBlock;
								}

								if (refTypeRef != HmiTemplateType.Undefined)
								{
									foreach (Item item in templates)
									{
										// Only templates whose stored type matches the resolved
										// kind are examined.
										if (refTypeRef == typeProperty.Get(item))
										{
											bool changedSomething = false;
											if (refTypeRef != HmiTemplateType.FunctionBlock)
											{
												// object.Equals with a non-null old reference means
												// a template whose stored reference is null never
												// matches.
												if (refTypeRef == HmiTemplateType.Program && object.Equals(associatedProgramProperty.Get(item), libRef))
												{
													associatedProgramProperty.Set(item, newLibRef);
													changedSomething = true;
												}
											}
											else if (object.Equals(associatedFunctionBlockProperty.Get(item), libRef))
											{
												associatedFunctionBlockProperty.Set(item, newLibRef);
												changedSomething = true;
											}

											if (changedSomething)
											{
												Item hmiProject = item.ParentsFirstOrDefault("hmi_project");
												if (hmiProject != null)
												{
													templatesToSave.Add(hmiProject);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// The result may be empty, and each project appears at most once.
			return templatesToSave;
		}
	}
}
