/*
 * Supplies the OPC export rows of the property grid for variables. One part chooses which
 * properties appear: one include-in-export property per item in the global controllers lookup,
 * followed by the writable-in-export property. These appear only in the default editing mode and
 * only when every selected variable has an elementary base type. The other part attaches rules to
 * those properties: undoable setters, and metadata change subscriptions that refresh the row but
 * skip the change the grid itself caused. For the per-controller properties it also checks that
 * the variable exists on that controller.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.ComponentModel;
using System.Linq;
using static RALROVO.SharkPLC.IDE.Definitions.LibraryModel.MetadataPropertiesExportImportOpc;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesExportImportOpc
    {
        /// <summary>
        /// Shared result for selections that get no OPC rows.
        /// </summary>
        static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];
        /// <summary>
        /// Appended after the per-controller properties for every selection that qualifies.
        /// </summary>
        static readonly PropertyDefinitionBase[] m_AllOpcFixProperties = new PropertyDefinitionBase[]
        {
            PropertyGridRulesExportImportOpcProperties.IsWritableInOpcExportTemp
        };

        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static SimplePropertyGridPart m_ExportImportEntries = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            // Each variable's type is resolved to its base type, and only elementary base types
            // get OPC rows; All is true for an empty selection.
            var allElementary = target.All(t => BackendHelpers.GetTypeBaseType((Type)((VariableModel)t).Type) is ElementaryType);
            if (allElementary)
            {
                var allVariables = target.All(t => t is VariableModel);
                if (allVariables && EditingModes.Default.IsCurrent())
                {
                    // Builds one IncludePlcInOpcExport property from each Item's reference, so the
                    // number of rows follows the number of controllers in the lookup.
                    var plcsWithPermanent = GlobalContext.LookupManager.GlobalLookup["controllers"]
                    .OfType<Item>().Select(p => PropertyGridRulesExportImportOpcProperties.GetIncludePlcInOpcExport(p.GetRef())).ToArray();

                    return plcsWithPermanent.Concat(m_AllOpcFixProperties).ToArray();
                }
            }
            return m_EmptyProperties;
        });

        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static SimplePropertyGridPart m_ValueEditorRules = new ExportImportRulesGenerator();


        class ExportImportRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Returns rules for the writable property and for the per-controller include
            /// properties, and empty rules for anything else.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(PropertyGridRulesExportImportOpcProperties.IsWritableInOpcExportTemp))
                {
                    // Shared by this rules object's Setter and Sensitivity closures. The setter
                    // raises it so that the notification caused by its own write is swallowed once
                    // instead of refreshing the row.
                    bool ignoreOwnRefresh = false;

                    return new SimplePropertyGridRules<bool>
                    {
                        Setter = (x, value) =>
                        {
                            ignoreOwnRefresh = true;
                            VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, x, value, undoToString: true, force: true);
                        },
                        View = new SimplePropertyView<bool>(target, prop),
                        Sensitivity = (x, action) =>
                        {
                            // Subscribes to IsWritableInOpcExport changes on the variable's
                            // metadata and returns that subscription; a variable without an
                            // existing reference or without metadata gets null and no
                            // subscription.
                            if (x is VariableModel variable)
                            {
                                if (variable.TryGetExistingRef(out var reference))
                                {
                                    var metadata = reference.GetMetadata();
                                    if (metadata != null)
                                    {
                                        return metadata.AddPropertyChangedHandler(_ =>
                                        {
                                            if (ignoreOwnRefresh)
                                            {
                                                ignoreOwnRefresh = false;
                                                return;
                                            }
                                            action();
                                        }, IsWritableInOpcExport.Name);
                                    }
                                }
                            }
                            return null;
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh
                    };
                }
                else if (prop.Name.StartsWith("IncludePlcInOpcExport.Temporary"))
                {
                    bool ignoreOwnRefresh = false;

                    return new SimplePropertyGridRules<bool>
                    {
                        Setter = (x, value) =>
                        {
                            ignoreOwnRefresh = true;
                            VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, x, value, undoToString: true, force: true);
                        },
                        View = new ValidatedPropertyViewWrapper<bool>(new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(target, prop))),
                        Sensitivity = (x, action) =>
                        {
                            if (x is VariableModel variable)
                            {
                                // Listens for IncludePlcInOpcExport changes on the metadata;
                                // ignoreOwnRefresh works as in the writable branch above.
                                var metadata = variable.GetRef().GetMetadata();
                                if (metadata != null)
                                {
                                    return metadata.AddPropertyChangedHandler(_ =>
                                    {
                                        if (ignoreOwnRefresh)
                                        {
                                            ignoreOwnRefresh = false;
                                            return;
                                        }
                                        action();
                                    }, IncludePlcInOpcExport.Name);
                                }
                            }
                            return null;
                        },
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh,
                        Validation = (x, value) =>
                        {
                            // Check if property used variable exists on PLC

                            if (value && x is VariableModel variable)
                            {
                                // The property's Metadata holds the controller reference; if it is
                                // not an ItemReference, initItem stays null and the result is a
                                // warning rather than an error.
                                var initItem = prop.Metadata is ItemReference controllerRef ? controllerRef.Element : null;
                                bool exists = false;
                                if (initItem == null || !variable.TryCheckIfExistsOnController(initItem, out exists))
                                {
                                    // A warning marks a result that could not be determined, while
                                    // the plain exception below marks a definite absence; a false
                                    // value skips the check entirely.
                                    return new WarningException(Core.Gettext.GT._("Unable to check if variable exists"));
                                }
                                else if (!exists)
                                {
                                    return new System.Exception(Core.Gettext.GT._("Variable doesn't exist on this PLC"));
                                }
                            }

                            // Null means the value passed validation.
                            return null;
                        }
                    };
                }

                return EmptyRules<T>();
            }
        }
    }
}
