/*
 * Execute handlers that add new children to a project or directory item. Program, function block
 * and function items come from a new-code-unit dialog preset to the matching kind and the "st"
 * language. Existing source files are picked in an open-file dialog and copied into the project's
 * definition directory. Directory items are named through a validated value dialog. Each handler
 * appends the new item to the target's Children and then passes it to
 * AddCommandContract.SetResult; the three new-code-unit handlers then open its editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Bindable.Linq;
using Microsoft.Win32;
using RALROVO.Core.Collections;
using RALROVO.Core.CommandLine;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static partial class SolutionItemCommandImpl
    {
        #region AddProgramPouCommand
        private static async void AddProgramPouCommand_Execute(
            Item project)
        {
            NewCodeUnitDialog newCuDialog = NewCodeUnitDialog.Create(project, false);
            newCuDialog.SelectedCodeUnitKind = CodeUnitKind.Program;
            newCuDialog.SelectedLanguage = "st";
            // The dialog's result becomes an Item only after ShowAsync completes. The item is
            // added to the project before SetResult and before the editor command, so both run on
            // an item that is already in the tree.
            Item item = (await newCuDialog.ShowAsync(GT._("Add Program")).OnResult()).Instantiate<Item>();
            project.Children.Add(item);
            AddCommandContract.SetResult(project, item);
            // Awaiting the OpenEditor command keeps this handler running until the editor command
            // finishes.
            await item.Invoke(SolutionItemCommands.OpenEditor);
        }
        #endregion
        #region AddExistingPouCommand
        private static async void AddExistingPouCommand_Execute(
            Item project)
        {
            #region Preconditions

            // The nearest definition stream directory is the destination folder for the copied
            // file further down.
            string directory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(project);

            OpenFileDialog existingCuDialog = new OpenFileDialog
            {
                Title = GT._("Open source code definition"),
                InitialDirectory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(project),
                Filter = SH.Format("{1}|*.{0}|{2}|*.*",
                "scu",
                GT._("Caldelio IDE source code file"),
                GT._("All Files"))
            };

            // FileName is read only after this await, so every later step uses the file the user
            // chose.
            await existingCuDialog.ShowAsync();
            #endregion

            #region Loading and project's integrity preparation

            string fileName = Path.GetFileName(existingCuDialog.FileName);
            // The item name is the file name with matches of m_GuidExpression removed, then
            // matches of m_ExtensionExpression.
            string name = m_GuidExpression.Replace(fileName, String.Empty);
            name = m_ExtensionExpression.Replace(name, String.Empty);

            // The language is detected from the file, and the kind is then worked out from that
            // language and the same file. The language's Name is stored on the new item.
            ICodeUnitDocumentLanguage language = CodeUnitLanguageManager.Current.GetLanguageFromFile(existingCuDialog.FileName);
            CodeUnitKind kind = CodeUnitLanguageManager.Current.GetKindFromFile(language, existingCuDialog.FileName);

            Item item = FactoryPrototype.Create(
                "codeunit",
                CodeUnitProperties.CodeUnitKindProperty, kind,
                CodeUnitProperties.CodeUnitLanguageTypeProperty, language.Name,
                ItemProperties.NameProperty, name).Instantiate<Item>();
            // If the stripped name already exists among the project's children, a non-colliding
            // name is chosen. It is set on the item before DetermineDocumentName runs, so that
            // call sees the final name.
            string uniqueName = SolutionRules.DetermineNonCollidingNewName(item, project, name);
            item.SetName(uniqueName);

            string nameInSolution = SolutionRules.DetermineDocumentName(item);

            #region Copying file

            // The chosen file is copied under the derived document name in the project's
            // directory. The item stores only that relative name as its document stream path, not
            // the full path.
            FileAccessLock.CopyFile(new FileInfo(existingCuDialog.FileName), new FileInfo(Path.Combine(directory, nameInSolution)), false);
            item.Set(ItemProperties.DocumentStreamPathProperty, nameInSolution);

            #endregion

            #endregion

            // The item joins the project only after the copy call returns. If CopyFile throws,
            // nothing is added.
            project.Children.Add(item);
            AddCommandContract.SetResult(project, item);
        }
        #endregion
        #region AddFBPouCommand
        private static async void AddFBPouCommand_Execute(
            Item project)
        {
            NewCodeUnitDialog newCuDialog = NewCodeUnitDialog.Create(project, false);
            newCuDialog.SelectedCodeUnitKind = CodeUnitKind.FunctionBlock;
            newCuDialog.SelectedLanguage = "st";
            // Same flow as the program handler, with the kind preset to FunctionBlock.
            Item item = (await newCuDialog.ShowAsync(GT._("Add Function Block")).OnResult()).Instantiate<Item>();
            project.Children.Add(item);
            AddCommandContract.SetResult(project, item);
            await item.Invoke(SolutionItemCommands.OpenEditor);
        }
        #endregion
        #region AddFunctionPouCommand
        private static async void AddFunctionPouCommand_Execute(
            Item project)
        {
            NewCodeUnitDialog newCuDialog = NewCodeUnitDialog.Create(project, false);
            newCuDialog.SelectedCodeUnitKind = CodeUnitKind.Function;
            newCuDialog.SelectedLanguage = "st";
            // Same flow as the program handler, with the kind preset to Function.
            Item item = (await newCuDialog.ShowAsync(GT._("Add Function")).OnResult()).Instantiate<Item>();
            project.Children.Add(item);
            AddCommandContract.SetResult(project, item);
            await item.Invoke(SolutionItemCommands.OpenEditor);
        }
        #endregion
        #region AddDirectoryCommand
        private static async void AddDirectoryCommand_Execution(Item x)
        {
            // The first validator rejects a name already used by an Item child of x. The second
            // rejects null or empty input. OnResult yields the accepted name.
            string name = await ValueDialog<string>.Create(GT._("Name:"),
                userName =>
                {
                    // Only Item children are checked, with an ordinal comparison, so names that
                    // differ only in case are allowed.
                    if (x.Children.OfType<Item>().Any(i => String.Equals( // Check duplicate names
                        i.GetName(), userName)))
                        return Tuple.Create(false, GT._("{0} already exists in parent directory"));

                    return Tuple.Create(true, String.Empty);
                },
                userName => Tuple.Create(!String.IsNullOrEmpty(userName), GT._("Directory name should not be empty."))).ShowAsync(GT._("Add Directory")).OnResult();

            // The directory item comes from m_Factory with only its name set. It is added to x's
            // children and reported through SetResult without being cast to Item.
            object added = m_Factory.Create(
                "directory",
                ItemProperties.NameProperty, name);
            x.Children.Add(added);
            AddCommandContract.SetResult(x, added);
        }
        #endregion
    }
}
