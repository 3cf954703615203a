/*
 * Registers the IDE commands for HMI text templates as static fields marked with
 * CommandImplementation or ItemDefinition attributes, covering creating a template, renaming it,
 * finding text-menu export paths for export and preview, importing a legacy template into an HMI
 * project and deleting a terminal's text-template content. The compound commands are built from
 * contract steps and lambdas, and those lambdas pass data to one another only through the
 * contracts' static getters and setters: the add command stores the new item with SetResultItem
 * and reads it back later with GetResultItem. Three small static helpers close the class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.IO;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.Xml.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    /// <summary>
    /// Provides all command implementations for SolutionItems.
    /// </summary>
    public class SolutionItemCommandsImpl
    {
        #region Command implementations

        /// <summary>
        /// Creates a new HMI text template from the add-template dialog, then optionally imports
        /// HMI variables into it and finally enables undo on its document.
        /// </summary>
        [CommandImplementation]
        static ICommand m_AddNewHmiTempalteCommandImplementation = CommandFactory.CreateCompound(
            lookupkey: "ISelectable",
            command: SolutionItemCommandsHmi.AddNewHmiTemplate,
            commandParts: new ContractCommandPartColl<Item, Tuple<IEnumerable<Item>, string>>
            {
                {
                    RC.When(AddNewHmiTemplateCommandContract.CheckDialogResult)
                },
                AddNewHmiTemplateCommandContract.CreateTemplate,
                (_targets, _parameter) =>
                {
                    // Nothing is built when the dialog gave no result or its DisplayType is not
                    // Type, so no result item is stored and the later part returns early.
                    var dialogResult1 = AddNewHmiTemplateCommandContract.GetDialogResult();
                    if (dialogResult1 == null || dialogResult1.DisplayType != HmiTextDisplayType.Type)
                    {
                        return;
                    }
                    // The list alternates a property key and its value, e.g. Name, "Menu1", Type,
                    // FunctionBlock, then the association pair added below: six entries, three
                    // pairs, handed as one array to FactoryPrototype.Create.
                    var newHmiTemplate = new List<object>
                    {
                        ItemProperties.NameProperty,
                        dialogResult1.Name,
                        HmiTextTemplateItemProperties.TypeProperty,
                        dialogResult1.Type
                    };
                    // The template type decides which association property is added; each
                    // supported case appends exactly one key/value pair.
                    switch (dialogResult1.Type)
                    {
                        case HmiTemplateType.FunctionBlock:
                            newHmiTemplate.AddRange(new object[]
                            {
                            HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty,
                            dialogResult1.FunctionBlock
                            });
                            break;
                        case HmiTemplateType.Program:
                            newHmiTemplate.AddRange(new object[]
                            {
                            HmiTextTemplateItemProperties.AssociatedProgramProperty,
                            dialogResult1.Program
                            });
                            break;
                        case HmiTemplateType.Plc:
                            newHmiTemplate.AddRange(new object[]
                            {
                            HmiTextTemplateItemProperties.AssociatedPlcProperty,
                            dialogResult1.Plc
                            });
                            break;
                        case HmiTemplateType.Terminal:
                            newHmiTemplate.AddRange(new object[]
                            {
                        HmiTextTemplateItemProperties.AssociatedTerminalProperty,
                        dialogResult1.Terminal
                            });
                            break;
                        default:
                            // Any type outside these four throws, so a template is never created
                            // without an association.
                            throw Exceptions.UnhandledEnumValue(nameof(dialogResult1.Type), dialogResult1.Type, "Text Templates do not support provided type.");
                    }

                    // The "hmi_text_template" type id must match the IsItem check in the later
                    // part and the Definition attribute on the rename command.
                    var prototype = FactoryPrototype.Create(
                        "hmi_text_template",
                        newHmiTemplate.ToArray());
                    var hmitemp = prototype.Instantiate<Item>();
                    // Hands the new item to the later part of this compound command, which reads
                    // it back with GetResultItem.
                    AddNewHmiTemplateCommandContract.SetResultItem(hmitemp);
                },
                RC.When(AddNewHmiTemplateCommandContract.CreateTemplate),
                AddNewHmiTemplateCommandContract.AfterTemplateCreated,
                async (_targets, _parameter) =>
                {
                    var hmitemp = AddNewHmiTemplateCommandContract.GetResultItem();
                    var dialogResult1 = AddNewHmiTemplateCommandContract.GetDialogResult();
                    // Returns before undo is enabled when no item was stored or the stored item is
                    // some other kind.
                    if (hmitemp == null || !hmitemp.IsItem("hmi_text_template"))
                        return;

                    // Variables are imported only when the dialog asked for it; with a null dialog
                    // result the import is skipped but undo is still enabled below.
                    if (dialogResult1 != null && dialogResult1.GetImportHmiVariables())
                    {
                        RoutedCommand cgEditCommand;

                        // Maps each template type to its import command, matching the association
                        // chosen when the template was built.
                        switch (dialogResult1.Type)
                        {
                            case HmiTemplateType.FunctionBlock:
                                cgEditCommand = HmiEditorCommands.ImportHmiVariablesFromFb;
                                break;
                            case HmiTemplateType.Program:
                                cgEditCommand = HmiEditorCommands.ImportHmiVariablesFromProgram;
                                break;
                            case HmiTemplateType.Plc:
                                cgEditCommand = HmiEditorCommands.ImportHmiVariablesFromDevice;
                                break;
                            case HmiTemplateType.Terminal:
                                cgEditCommand = HmiEditorCommands.ImportHmiVariablesFromTerminal;
                                break;
                            default:
                                throw Exceptions.UnhandledEnumValue(nameof(dialogResult1.Type), dialogResult1.Type, "HMI import not implemented for provided type");
                        }
                        // When the import command cannot run for this item the import is skipped
                        // with no message; undo on the document is enabled only after any import
                        // has finished.
                        if (cgEditCommand.CanInvoke(parameter: hmitemp))
                        {
                            await cgEditCommand.InvokeIfCan(parameter: hmitemp);
                        }
                    }

                    (hmitemp.GetDocument() as HmiTextTemplate)?.EnableUndo();
                }
            },
                (_targets, _parameter) => true
            );

        /// <summary>
        /// Rename without refactoring for text templates only forwards the new name to the template
        /// document.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { "hmi_text_template" })]
        static IDefinitionChunk m_RenameItemWithoutRefactorCommandImplementation1 = ItemCommandDefinition.Create<Item, string>(
            BaseCommands.RenameItemWithoutRefactor,
            (x, par) =>
            {
                // A null item or a document that is not an HmiTextTemplate leaves the rename
                // without effect here.
                if (x == null)
                    return;
                if (x.GetDocument() is HmiTextTemplate htt)
                {
                    htt.OnHmiTemplateRenamed(par);
                }
            },
            SolutionRules.ItemCommandCanExecutePredicate);

        /// <summary>
        /// Its execute action is empty, so the command works only as a check through its
        /// can-execute predicate: true just for a terminal whose text-menu DefinitionPath has been
        /// set away from its default value.
        /// </summary>
        [CommandImplementation]
        static ICommand m_HasMenuDefinitionPathCheck = new RoutedCommandModel<Item>(
            SolutionItemCommandsHmi.HasMenuDefinitionPathCheck,
            target =>
            {                
            },
            target => target != null && target.TypeId == "terminal" && TextMenuProperties.DefinitionPath.HasDefaultValue(target) == false);

        /// <summary>
        /// Export fills in menu paths: for each target terminal with a definition path, the
        /// assigned template's export path is registered under the "TextMenu" key.
        /// </summary>
        [CommandImplementation]
        static ICommand m_ExportDefinitionsCommandImplementation = CommandFactory.CreateCompound(
            lookupkey: "ISelectable",
            command: SolutionItemCommandsHmi.ExportDefinition,
            commandParts: new ContractCommandPartColl<Item, Tuple<IEnumerable<Item>, string>>
            {
                {
                    RC.When(HmiDefinitionPathLogicCommandContract.TargetsDetermined)
                },
                HmiDefinitionPathLogicCommandContract.GetMenuPaths,
                (_targets, _parameter) =>
                {
                    // Targets come from the contract and not from the _targets parameter.
                    var targets = HmiDefinitionPathLogicCommandContract.GetTargets();

                    foreach (var target in targets)
                    {
                        // Same test as the HasMenuDefinitionPathCheck predicate; terminals without
                        // a definition path get no menu path.
                        if (target != null && target.TypeId == "terminal" && TextMenuProperties.DefinitionPath.HasDefaultValue(target) == false)
                        {
                            var multipleAssignedTemplateInfo = TextMenuProperties.GetAssignedTemplate(target);
                            HmiDefinitionPathLogicCommandContract.SetMenuPathForTarget(target, multipleAssignedTemplateInfo.ExportPath, "TextMenu");
                        }
                    }
                },
            },
            (_targets, _parameter) => true
            );

        /// <summary>
        /// Preview runs the same menu-path logic as export, but it is attached to the SaveAndBuild
        /// step of the contract.
        /// </summary>
        [CommandImplementation]
        static ICommand m_ShowPreviewCommandImplementation = CommandFactory.CreateCompound(
            lookupkey: "ISelectable",
            command: SolutionItemCommandsHmi.ShowPreview,
            commandParts: new ContractCommandPartColl<Item, Tuple<IEnumerable<Item>, string>>
            {
                {
                    RC.When(HmiDefinitionPathLogicCommandContract.SaveAndBuild)
                },
                HmiDefinitionPathLogicCommandContract.GetMenuPaths,
                (_targets, _parameter) =>
                {
                    var targets = HmiDefinitionPathLogicCommandContract.GetTargets();
                    foreach (var target in targets)
                    {
                        if (target != null && target.TypeId == "terminal" && TextMenuProperties.DefinitionPath.HasDefaultValue(target) == false)
                        {
                            var multipleAssignedTemplateInfo = TextMenuProperties.GetAssignedTemplate(target);
                            HmiDefinitionPathLogicCommandContract.SetMenuPathForTarget(target, multipleAssignedTemplateInfo.ExportPath, "TextMenu");
                        }
                    }
                },
            },
            (_targets, _parameter) => true
            );

        /// <summary>
        /// Imports a legacy HMI template into an HMI project: it asks for the file and association,
        /// creates a text template, fills it from the legacy file and opens its editor.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { "hmi_project" })]
        static IDefinitionChunk m_ImportLegacyHmiTemplate = ItemCommandDefinition.Create<Item, object>(
            SolutionItemCommandsHmiText.ImportLegacyHmiTemplate,
            async (hmiproject, par) =>
            {
                // The dialog receives whether simple GUI mode is current; a cancelled dialog
                // returns no value and nothing is created.
                var legacyTemplarteImportResult = await ImportHmiTemplateDialog.Create(hmiproject, GuiModesSimpleMode.SimpleMode.IsCurrent()).ShowAsync(GT._("Import Legacy HMI template"));
                if (!legacyTemplarteImportResult.HasValue)
                    return;
                var legacyTemplarteImportInfo = legacyTemplarteImportResult.Value;

                var newLegacyImportHmiTemplate = new List<object>();
                newLegacyImportHmiTemplate.AddRange(new object[]
                   {
                            ItemProperties.NameProperty,
                            legacyTemplarteImportInfo.Name,
                            HmiTextTemplateItemProperties.TypeProperty,
                            legacyTemplarteImportInfo.Type,
                   });

                // Only Plc and Terminal templates can be imported; any other type throws
                // NotImplementedException, while the add command above also accepts FunctionBlock
                // and Program.
                switch (legacyTemplarteImportInfo.Type)
                {
                    case HmiTemplateType.Plc:
                        newLegacyImportHmiTemplate.AddRange(new object[]
                        {
                            HmiTextTemplateItemProperties.AssociatedPlcProperty,
                            legacyTemplarteImportInfo.Plc
                        });
                        break;
                    case HmiTemplateType.Terminal:
                        newLegacyImportHmiTemplate.AddRange(new object[]
                        {
                            HmiTextTemplateItemProperties.AssociatedTerminalProperty,
                            legacyTemplarteImportInfo.Terminal
                        });
                        break;
                    default:
                        throw new NotImplementedException($"HmiTemplateType not implemented: {legacyTemplarteImportInfo.Type}");
                }
                var hmitemp = FactoryPrototype.Create("hmi_text_template",
                    newLegacyImportHmiTemplate.ToArray()).Instantiate<Item>();

                // The item is added to the project and reported as the add result before its
                // content is imported.
                hmiproject.Children.Add(hmitemp);

                AddCommandContract.SetResult(hmiproject, hmitemp);

                if (hmitemp.GetDocument() is HmiTextTemplate textTemplDoc)
                {
                    var lcdMenuImporter = new HmiTextTemplateImporterLcdMenu();
                    if (textTemplDoc.TemplateType == HmiTemplateType.Terminal)
                    {
                        // For a terminal template every connection is passed with the parsed VM
                        // image of its connected element, or a null image when the connection has
                        // no element.
                        lcdMenuImporter.ImportTerminalTemplate(
                            legacyTemplarteImportInfo.Path,
                            textTemplDoc,
                            legacyTemplarteImportInfo.Connections.ToDictionary(
                                kp => kp.Key,
                                kp =>
                                {
                                    var item = kp.Value.Element;
                                    if (item != null)
                                    {
                                        return Tuple.Create(kp.Value, CompilationProperties.ParsedVmImageProperty.Get(item));
                                    }
                                    else
                                    {
                                        return Tuple.Create(kp.Value, (Image)null);
                                    }
                                })
                        );
                    }
                    else
                    {
                        // For a PLC template the image stays null when the chosen PLC has no
                        // element, and the importer receives that null.
                        Image parsedVmImage = null;
                        var plcItem = legacyTemplarteImportInfo.Plc.Element;
                        if (plcItem != null)
                        {
                            parsedVmImage = CompilationProperties.ParsedVmImageProperty.Get(plcItem);
                        }
                        lcdMenuImporter.ImportPlcTemplate(legacyTemplarteImportInfo.Path, textTemplDoc, parsedVmImage);
                    }
                    // Undo is enabled only after the imported content is in the document.
                    textTemplDoc.EnableUndo();
                }

                // Opening the editor is the last step, after the template is created, filled and
                // undo-enabled.
                await hmitemp.Invoke(SolutionItemCommands.OpenEditor);                
            }, SolutionRules.ItemCommandCanExecutePredicate);

        /// <summary>
        /// Deletes a terminal's text-template content by running the DeleteTerminalContent bundle
        /// on the HmiText directory with the current command token.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { "terminal" })]
        static IDefinitionChunk m_DeleteTextTemplateImplementation = ItemCommandDefinition.Create<Item, object>(
           SolutionItemCommandsHmiText.DeleteTextTemplate,
           (x, par) =>
           {
               DeleteTerminalContent.Bundle.Invoke(CommandContext.CurrentToken, x, KnownDirectoryId.HmiText);
           },
            (x, par) =>
            {

                // Enabled only when no keyed routed-command activity is running, or when an
                // internal activity is active.
                if (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() ||
                    InternalActivityContext.IsActive)
                {
                    // Deletion is also limited to the default editing mode.
                    if (EditingModes.Default.IsCurrent())
                    {
                        var hwcap = TerminalProperties.HwCapabilities.Get(x);
                        if (hwcap != null)
                        {
                            // A missing capability reads as 0, so the terminal must report a
                            // non-zero character-display capability; both 1 and 2 enable the
                            // command, and a null capability table disables it.
                            var value = hwcap.TryGetValue("capabilities.hmi.chardisplay.available", 0);
                            if (value != 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            });
        #endregion

        /// <summary>
        /// Returns the item sequence from a targets/string parameter tuple, or null when the tuple
        /// itself is null.
        /// </summary>
        static IEnumerable<T> GetWorkingSet<T>(Tuple<IEnumerable<T>, string> param)
        {
            if (param != null)
                return param.Item1;

            return null;
        }

        /// <summary>
        /// Example: 4294967295 converts to uint.MaxValue, while 4294967296 or -1 throw.
        /// </summary>
        static uint GetDataSize(long dataLength)
        {
            return Convert.ToUInt32(dataLength);  // throws OverflowException if negative or > 4 GB
        }

        /// <summary>
        /// Stops after the first entry, so a directory with many entries is not listed in full; a
        /// missing path makes the enumeration throw instead of returning true.
        /// </summary>
        static bool IsDirectoryEmpty(string path)
        {
            using (var en = Directory.EnumerateFileSystemEntries(path).GetEnumerator())
            {
                return !en.MoveNext();
            }
        }        
    }
}
