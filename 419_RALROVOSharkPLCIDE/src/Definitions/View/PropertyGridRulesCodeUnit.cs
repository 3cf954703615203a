/*
 * Supplies property-grid behaviour for items of type "codeunit" through static parts tagged with
 * composition attributes. Editing a code unit's namespace or version first detaches its metadata,
 * then queues an action for the owning project that clones it back. Namespace, version and name
 * edits are all rejected if the resulting declaration full name clashes with a sibling's. Further
 * parts add a parameters entry for callable metadata, hide the unit property on call metadata, and
 * give metadata images a file-picker editor that copies the chosen picture into the definition's
 * "imgs" folder as PNG.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.LibraryModel;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesCodeUnit
    {
        /// <summary>
        /// Rules part for code units; the generator below returns rules only for the namespace,
        /// version and name properties.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        static SimplePropertyGridPart m_CodeUnitRules = new CodeUnitRulesGenerator();

        /// <summary>
        /// Handles each property by comparing it with known property definitions in turn; the first
        /// match returns its rules.
        /// </summary>
        public class CodeUnitRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Returns a typed rules object for namespace, version or name, and EmptyRules for any
            /// other property.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(CodeUnitProperties.CodeUnitNamespaceProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        View = new EditablePropertyViewWrapper<string>(
                            new SimplePropertyView<string>(target, prop as PropertyDefinitionBase)
                        ),
                        Setter = (x, value) =>
                        {
                            // Item1 tells whether the code unit has metadata at all; Item2 holds
                            // the individual entries, whose targets are used below to re-match
                            // children.
                            var metadataAll = ((Item)x).GetAllCodeUnitMetadata();
                            if (metadataAll.Item1 != null)
                            {
                                // Metadata is removed before the namespace changes, and the clone
                                // action is queued with the parent "project" item and this code
                                // unit. The lambda captures metadataAll, so the old metadata stays
                                // reachable after removal.
                                ProjectModelRules.CodeUnitRemoveMetadata((Item)x);
                                PostCompileEventManager.AddActionBackgroundThread(((Item)x).ParentsFirstOrDefault("project"), (Item)x, () =>
                                {
                                    // For each target child, picks the first old entry whose
                                    // target is a LibraryElementReference whose last name segment
                                    // equals the child's NameIdentifier. For example, an entry
                                    // referencing A.B.Foo matches a child named Foo; with no match
                                    // the selector yields null.
                                    return ProjectModelRules.CodeUnitCloneMetadata(metadataAll.Item1, (Item)x, targetChild => metadataAll.Item2.FirstOrDefault(m => m.Target != null && m.Target is LibraryElementReference &&
                                        ((LibraryElementReference)m.Target).FullNameIdentifier.Value.Last().AsIdentifier().Equals(targetChild.NameIdentifier)), true);
                                });

                            }
                            // The new value is written only after the metadata has been detached
                            // and the clone action queued.
                            x.Set(CodeUnitProperties.CodeUnitNamespaceProperty, value);
                        },
                        Validation = (t, value) =>
                        {
                            // An empty or null namespace skips the syntax check but still goes
                            // through the uniqueness check below.
                            if (!String.IsNullOrEmpty(value))
                            {
                                // Item1 of the result is an error message; null means the name
                                // parsed cleanly.
                                var validationResult = Compiler.Compiler.ParseNameChecked(value);
                                if (validationResult.Item1 != null)
                                {
                                    return new ApplicationException(validationResult.Item1);
                                }
                            }
                            // Builds the declaration full name from the item with only the
                            // namespace argument supplied. The name is then checked for uniqueness
                            // against DeclarationFullNameProperty among the items under the same
                            // parent.
                            if (!SolutionRules.IsUnique(CanonicalCompoundIdentifier.Create(Compiler.Compiler.ParseName(ProjectModelRules.DetermineCodeUnitDeclarationFullName((Item)t, null, value, null)), false), CodeUnitProperties.DeclarationFullNameProperty, (Item)t, (Item)((Item)t).Parent))
                            {
                                return new ApplicationException(GT._("CodeUnit with this declaration already exists"));
                            }
                            // A null exception signals that the value is accepted.
                            return null;
                        }
                    };
                }
                // Version rules follow the same detach-and-clone pattern as the namespace, but
                // parse the text into a CodeVersion.
                if (prop.Equals(CodeUnitProperties.VersionProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        View = new EditablePropertyViewWrapper<string>(
                            new SimplePropertyView<string>(target, prop as PropertyDefinitionBase)
                        ),
                        Getter = x => x.Get(CodeUnitProperties.VersionProperty).ToString(),
                        Setter = (x, value) =>
                        {

                            var metadataAll = ((Item)x).GetAllCodeUnitMetadata();
                            if (metadataAll.Item1 != null)
                            {
                                ProjectModelRules.CodeUnitRemoveMetadata((Item)x);
                                PostCompileEventManager.AddActionBackgroundThread(((Item)x).ParentsFirstOrDefault("project"), (Item)x, () =>
                                {
                                    return ProjectModelRules.CodeUnitCloneMetadata(metadataAll.Item1, (Item)x, targetChild => metadataAll.Item2.FirstOrDefault(m => m.Target != null && m.Target is LibraryElementReference &&
                                        ((LibraryElementReference)m.Target).FullNameIdentifier.Value.Last().AsIdentifier().Equals(targetChild.NameIdentifier)), true);
                                });

                            }
                            // CodeVersion.Parse is used here, while Validation below uses TryParse
                            // on the same text.
                            x.Set(CodeUnitProperties.VersionProperty, CodeVersion.Parse(value));
                        },
                        VisibilityPredicate = x =>
                        {
                            // The version row is visible only on "codeunit" items that sit inside
                            // a project. That project's ProjectKind must be Library; without a
                            // project the row is hidden.
                            if (!(x is Item && ((Item)x).TypeId == "codeunit"))
                                return false;

                            var project = ((Item)x).ParentsFirstOrDefault("project");
                            if (project == null)
                                return false;
                            return ProjectProperties.ProjectKind.Get(project) == ProjectKind.Library;
                        },
                        Validation = (t, value) =>
                        {
                            // The Zero initial value is overwritten by TryParse; on failure the
                            // method returns before the version is used.
                            CodeVersion version = CodeVersion.Zero;
                            if (!CodeVersion.TryParse(value, out version))
                            {
                                // Accepted forms are spelled out in the message, e.g. v1_2 or
                                // vNone.
                                return new ApplicationException(GT._("Version has to be in form 'v{number}_{number}' or 'vNone'"));
                            }

                            // Same sibling uniqueness check as for the namespace, but only the
                            // version slot of the declaration full name is supplied.
                            if (!SolutionRules.IsUnique(CanonicalCompoundIdentifier.Create(Compiler.Compiler.ParseName(ProjectModelRules.DetermineCodeUnitDeclarationFullName((Item)t, null, null, version)), false), CodeUnitProperties.DeclarationFullNameProperty, (Item)t, (Item)((Item)t).Parent))
                            {
                                return new ApplicationException(GT._("CodeUnit with this declaration already exists"));
                            }
                            return null;
                        }
                    };
                }
                // Name rules add only validation; the check runs just for code-unit items, so
                // renaming other items is never blocked here.
                if (prop.Equals(ItemProperties.NameProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (t, value) =>
                        {
                            // For a code unit, the proposed name is put into the name slot of the
                            // declaration full name before checking uniqueness.
                            if (t.IsItem("codeunit"))
                            {
                                if (!SolutionRules.IsUnique(CanonicalCompoundIdentifier.Create(Compiler.Compiler.ParseName(ProjectModelRules.DetermineCodeUnitDeclarationFullName((Item)t, value, null, null)), false), CodeUnitProperties.DeclarationFullNameProperty, (Item)t, (Item)((Item)t).Parent))
                                {
                                    return new ApplicationException(GT._("CodeUnit with this declaration already exists"));
                                }
                            }
                            return null;
                        }
                    };
                }
                // Properties not handled above get empty rules of the matching type.
                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Entry generator that adds extra properties to the grid rather than rules for existing
        /// ones.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        static SimplePropertyGridPart m_CodeUnitEntries2 = SimplePropertyGridEntryGenerator.Create(
            (targetsource, target) =>
            {
                // Only a single selected Item whose first target is a Metadata gets extra entries;
                // any other selection yields none.
                if (targetsource.Length != 1 || !(targetsource[0] is Item) || !(target[0] is Metadata))
                {
                    return Enumerable.Empty<PropertyDefinitionBase>();
                }

                // Only metadata whose target element implements ICallable gets the
                // ParametersMetadata entry.
                if (((Metadata)target[0]).Target.Element is ICallable)
                {
                    return new[]
                {
                    PropertyGridRulesCodeUnitProperties.ParametersMetadata,
                };
                }
                return Enumerable.Empty<PropertyDefinitionBase>();
            });

        [ItemDefinition]
        [Definition("codeunit")]
        static SimplePropertyGridPart m_CodeUnit_UnitHiding = SimplePropertyGridPart.CreateHide((target, prop) => prop.Equals(LibraryModel.MetadataProperties.Unit) &&
                 (target is Metadata && ((Metadata)target).TypeId == "library.metadata.call"));

        /// <summary>
        /// Registered both for "codeunit" and for LibraryElement, so these image, help and
        /// parameters rules apply in both contexts.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        [Definition(typeof(LibraryElement))]
        static SimplePropertyGridPart m_CodeUnit_Rules2 = new CodeUnit_RulesPropertyGenerator();

        /// <summary>
        /// Handles the image path, help path and parameters metadata properties; anything else gets
        /// empty rules.
        /// </summary>
        class CodeUnit_RulesPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The image editor wraps a plain view in an open-file dialog, and that in a reset
                // wrapper. Picking a file runs the first lambda and resetting runs the second.
                if (prop.Equals(LibraryModel.MetadataProperties.ImagePath))
                {
                    return new SimplePropertyGridRules<ApplicationModel.Infrastructure.HelperStructures.ImageValue>
                    {
                        View = new ResetPropertyViewWrapper<ApplicationModel.Infrastructure.HelperStructures.ImageValue>(
                            new OpenDialogPropertyViewWrapper<ApplicationModel.Infrastructure.HelperStructures.ImageValue>(
                            new SimplePropertyView<ApplicationModel.Infrastructure.HelperStructures.ImageValue>(target, prop as PropertyDefinitionBase),
                            new OpenFileDialog()
                            {
                                Filter = GT._("Image files|*.jpg;*.png;*.gif;*.bmp|All Files|*.*"),
                                Title = GT._("Select Image")
                            },
                            (dialog, wrappedItem) =>
                            {
                                // The callback receives the dialog after a file was chosen and
                                // reads its path before touching the store folder.
                                string fileName = (dialog as OpenFileDialog).FileName;

                                // Images are stored in an "imgs" folder under the definition
                                // stream directory of the metadata's source item; the folder is
                                // created on first use.
                                var metadataSource = (((object[])SimplePropertyGrid.UnwrapTarget(wrappedItem))[0] as Metadata).GetMetadataSource();
                                string imagePath = Path.Combine(ItemProperties.DefinitionStreamDirectoryProperty.Get(metadataSource), "imgs");
                                if (!Directory.Exists(imagePath))
                                {
                                    FileAccessLock.CreateDirectory(new DirectoryInfo(imagePath));
                                }
                                string currentImagePath = (LibraryModel.MetadataProperties.ImagePath.Get(wrappedItem));
                                // With no current image path the combine yields the folder itself.
                                // FileInfo.Exists is false for a directory, so nothing is deleted
                                // in that case.
                                var currentImageFile = new FileInfo(Path.Combine(imagePath, currentImagePath ?? string.Empty));
                                if (currentImageFile.Exists)
                                {
                                    FileAccessLock.DeleteFile(currentImageFile);
                                }

                                // Each pick gets a fresh GUID file name. The stored copy is always
                                // PNG whatever the source format, because the bitmap is re-encoded
                                // below.
                                string fileName2 = Guid.NewGuid().ToString() + ".png";
                                string imagePath2 = Path.Combine(imagePath, fileName2);
                                try
                                {
                                    // A blank file name leaves bitmapSource null; otherwise the
                                    // cached bitmap is set to system DPI and converted to BGRA32
                                    // before saving.
                                    var bitmapSource = String.IsNullOrWhiteSpace(fileName) ? null : BitmapHelpers.BitmapSourceToBrga32(BitmapHelpers.SetSystemDpi(
                                        BitmapCache.GetCreate(fileName)));
                                    BitmapHelpers.SaveBitmapSource(bitmapSource, imagePath2, new PngBitmapEncoder());
                                    // Only the bare file name is stored, relative to the "imgs"
                                    // folder. The Image property holds an opacity-alpha version of
                                    // the same bitmap.
                                    LibraryModel.MetadataProperties.ImagePath.Set(wrappedItem, fileName2);
                                    LibraryModel.MetadataProperties.Image.Set(wrappedItem, BitmapHelpers.Bgra32BitmapSourceToOpacityAlpha(bitmapSource));
                                }
                                catch (Exception)
                                {
                                }
                            }),
                            (wrappedItem, rules) =>
                            {
                                // Reset sets both image properties back to UnsetValue.
                                LibraryModel.MetadataProperties.ImagePath.Set(wrappedItem, PropertyDefinitionBase.UnsetValue);
                                LibraryModel.MetadataProperties.Image.Set(wrappedItem, PropertyDefinitionBase.UnsetValue);
                            }),
                        Getter = wrappedItem => new ApplicationModel.Infrastructure.HelperStructures.ImageValue(
                            LibraryModel.MetadataProperties.ImagePath.Get(wrappedItem),
                            LibraryModel.MetadataProperties.Image.Get(wrappedItem), 96, 24, true)
                    };
                }

                // Do not show this property here.
                if (prop.Equals(MetadataProperties.HelpPath))
                {
                    return EmptyRules<T>();
                }

                // Parameters metadata uses a custom editor. It creates a ParametersMetadataEditor
                // from the unwrapped target array and the rules' getter.
                if (prop.Equals(PropertyGridRulesCodeUnitProperties.ParametersMetadata))
                {
                    return new SimplePropertyGridRules<System.Collections.Generic.IEnumerable<Metadata>>
                    {
                        View = new CustomEditorPropertyViewWrapper<System.Collections.Generic.IEnumerable<Metadata>>(
                                new SimplePropertyView<System.Collections.Generic.IEnumerable<Metadata>>(target, prop as PropertyDefinitionBase),
                                (_, x, val) => ParametersMetadataEditor.Create((object[])SimplePropertyGrid.UnwrapTarget(x), val.Getter), false),
                    };
                }
                // Any other property on metadata or library elements gets empty rules here.
                return EmptyRules<T>();
            }
        }
    }
}
