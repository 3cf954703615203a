/*
 * Collects the settings for a new code unit (kind, language, name, optional namespace and optional
 * version) and turns them into a "codeunit" factory prototype as the dialog's result. Name,
 * namespace and version are child value dialogs with their own validator lists, while kind and
 * language are plain properties. Every input change and every child validity change leads to
 * UpdateResult, which publishes a prototype only when all required parts are present and the
 * uniqueness check left no error. The uniqueness check runs as a side effect of the child
 * validators and reports through CheckUniqueErrorMessage, whose setter re-runs UpdateResult.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class NewCodeUnitDialog : CompoundDialogLogic<FactoryPrototype>
    {
        /// <summary>
        /// Set by Create after construction and read only when CodeUnitKinds and Languages are
        /// fetched, so it narrows the choices offered without changing validation.
        /// </summary>
        private bool m_IsInSimpleMode;

        public IDialogLogic<string> NameDialog { get; private set; }

        private CodeUnitKind? m_SelectedCodeUnitKind;
        public CodeUnitKind? SelectedCodeUnitKind
        {
            get { return m_SelectedCodeUnitKind; }
            set
            {
                ChangeProperty(ref m_SelectedCodeUnitKind, value);
                UpdateResult();
            }
        }

        public IEnumerable<CodeUnitKind> CodeUnitKinds
        {
            get
            {
                // Full mode offers every kind except the enum default; simple mode offers every
                // kind except Mixed and Function.
                if (!m_IsInSimpleMode)
                    return ((CodeUnitKind[])Enum.GetValues(typeof(CodeUnitKind))).Cast<CodeUnitKind>().Except(new[] { default(CodeUnitKind) });
                return ((CodeUnitKind[])Enum.GetValues(typeof(CodeUnitKind))).Cast<CodeUnitKind>().Except(new[] { CodeUnitKind.Mixed, CodeUnitKind.Function });
            }
        }

        private string m_SelectedLanguage;
        public string SelectedLanguage
        {
            get { return m_SelectedLanguage; }
            set
            {
                ChangeProperty(ref m_SelectedLanguage, value);
                UpdateResult();
            }
        }

        public IEnumerable<string> Languages
        {
            get
            {
                // Simple mode also hides the "st" language; "unknown" is never offered, and
                // UpdateResult refuses it anyway.
                if (!m_IsInSimpleMode)
                    return CodeUnitLanguageManager.Current.LanguageTypes.Except(new[] { "unknown" });
                return CodeUnitLanguageManager.Current.LanguageTypes.Except(new[] { "unknown", "st" }); ;
            }

        }
        public IDialogLogic<string> VersionDialog { get; private set; }

        public IDialogLogic<string> NamespaceDialog { get; private set; }

        /// <summary>
        /// Mirrors the visibility that Create sets on the version child, so a view can hide the
        /// version field for executable projects.
        /// </summary>
        public bool VersionDialogVisibility { get { return ((ViewModelBase)(object)VersionDialog).IsVisible; } }


        private string m_CheckUniqueErrorMessage;
        /// <summary>
        /// Non-empty when CheckIsUnique found an existing code unit with the same declaration full
        /// name; any non-empty message blocks the result in UpdateResult.
        /// </summary>
        public string CheckUniqueErrorMessage
        {
            get { return m_CheckUniqueErrorMessage; }
            private set
            {
                ChangeProperty(ref m_CheckUniqueErrorMessage, value);
                UpdateResult();
            }
        }

        /// <summary>
        /// Each child dialog gets its own label and validator list; attaching them routes the
        /// children's validity changes to OnChildHasResultChanged.
        /// </summary>
        private NewCodeUnitDialog(
            Func<string, Tuple<bool, string>>[] nameValid,
            Func<string, Tuple<bool, string>>[] namespaceValid,
            Func<string, Tuple<bool, string>>[] versionValid)
        {
            NameDialog = ValueDialog<string>.Create(GT._("Name:"), nameValid);
            AttachToChild(NameDialog);

            NamespaceDialog = ValueDialog<string>.Create(GT._("Namespace:"), namespaceValid);
            AttachToChild(NamespaceDialog);

            VersionDialog = ValueDialog<string>.Create(GT._("Version:"), versionValid);
            AttachToChild(VersionDialog);
        }

        /// <summary>
        /// Any child becoming valid or invalid re-evaluates the combined result.
        /// </summary>
        protected override void OnChildHasResultChanged(IDialogLogic child, bool currentval)
        {
            UpdateResult();
        }

        /// <summary>
        /// The validators close over result, which is still null while the constructor runs, so
        /// validation triggered then falls back to the Mixed kind and skips the uniqueness check.
        /// The uniqueness validators always report success; their verdict goes to
        /// CheckUniqueErrorMessage instead, so it shows as one dialog-level error rather than on a
        /// single field.
        /// </summary>
        public static NewCodeUnitDialog Create(Item parentScope, bool isInSimpleMode = false)
        {
            NewCodeUnitDialog result = null;
            result = new NewCodeUnitDialog(
                new Func<string, Tuple<bool, string>>[]{
                    (string name) => {
                        // Name rules take an item, so a throwaway item of the currently selected
                        // kind is built just to validate the name against.
                        var codeUnitPrototype =
                            FactoryPrototype.Create(
                                "codeunit",
                                CodeUnitProperties.CodeUnitKindProperty, result == null ? CodeUnitKind.Mixed : result.SelectedCodeUnitKind.GetValueOrDefault());

                        var codeUnit = codeUnitPrototype.Instantiate<Item>();
                        return SolutionRules.ValidateName(codeUnit, name);
                    },
                    (string name) => {
                        // Rejects a name containing any character that
                        // Path.GetInvalidFileNameChars lists, as the error text says the file
                        // system must accept it.
                        var hasInvalidCharacters = name.LastIndexOfAny(Path.GetInvalidFileNameChars()) != -1;
                        return Tuple.Create(!hasInvalidCharacters, GT._("Invalid characters in code unit name (some characters are not supported by the file system)"));
                    },
                    (string name) => {
                        if (result != null)
                            result.CheckIsUnique(parentScope);

                        return Tuple.Create(true, String.Empty);
                    }
                },
                new Func<string, Tuple<bool, string>>[]
                {
                    (string nmspc) =>
                    {
                        // An empty namespace is valid; otherwise ParseNameChecked returns an error
                        // message in Item1, and a null Item1 doubles as the success flag.
                        var parsed = String.IsNullOrEmpty(nmspc) ? ("", new string[] { }) : RALROVO.SharkPLC.Compiler.Compiler.ParseNameChecked(nmspc);
                        return Tuple.Create(parsed.Item1 == null, parsed.Item1);
                    },
                    (string nmspc) =>
                    {
                        if (result != null)
                            result.CheckIsUnique(parentScope);

                        return Tuple.Create(true, String.Empty);
                    }
                },
                new Func<string, Tuple<bool, string>>[]{
                    (string version) => {
                        CodeVersion parsedVersion = CodeVersion.Zero;
                        // An empty version is accepted, and UpdateResult then adds no version
                        // property; any other text must parse as a CodeVersion.
                        return Tuple.Create(String.IsNullOrEmpty(version) || CodeVersion.TryParse(version, out parsedVersion), GT._("Version shall be in form \'v{number}_{number}\'"));
                    },
                    (string version) => {
                        if (result != null)
                            result.CheckIsUnique(parentScope);

                        return Tuple.Create(true, String.Empty);
                    }

                });
            ((ViewModelBase)(object)result.VersionDialog).IsVisible = parentScope.ParentsAndSelfFirstOrDefault("project").Get(ProjectProperties.ProjectKind) != ProjectKind.Executable;
            result.m_IsInSimpleMode = isInSimpleMode;
            return result;
        }

        private void UpdateResult()
        {
            // A result needs a valid name, a chosen kind, a language other than "unknown" and no
            // uniqueness error. For example, a selected kind, language "st", name "Motor" and
            // empty namespace and version give a prototype with only the kind, language and name
            // pairs.
            if (this.NameDialog.HasResult && this.SelectedCodeUnitKind.HasValue && this.SelectedLanguage != null && this.SelectedLanguage != "unknown" && string.IsNullOrEmpty(CheckUniqueErrorMessage))
            {
                // The definition is a flat list of alternating property and value, the same form
                // passed to FactoryPrototype.Create elsewhere in this class.
                List<object> definition = new List<object>(5);
                definition.AddRange(new object[] { CodeUnitProperties.CodeUnitKindProperty, this.SelectedCodeUnitKind.Value });
                definition.AddRange(new object[] { CodeUnitProperties.CodeUnitLanguageTypeProperty, this.SelectedLanguage });
                definition.AddRange(new object[] { ItemProperties.NameProperty, this.NameDialog.Result });

                if (this.NamespaceDialog.HasResult && !String.IsNullOrEmpty(this.NamespaceDialog.Result))
                    definition.AddRange(new object[] { CodeUnitProperties.CodeUnitNamespaceProperty, this.NamespaceDialog.Result });
                // Parse is used rather than TryParse because the version child only has a result
                // once its validator accepted the text.
                if (this.VersionDialog.HasResult && !String.IsNullOrEmpty(this.VersionDialog.Result))
                    definition.AddRange(new object[] { CodeUnitProperties.VersionProperty, CodeVersion.Parse(this.VersionDialog.Result) });

                this.Result = FactoryPrototype.Create("codeunit", definition.ToArray());
                HasResult = true;
            }
            else
                HasResult = false;
        }

        /// <summary>
        /// Builds the declaration full name the new code unit would get from name, namespace,
        /// version and the enclosing project's kind, then looks for an existing item with that full
        /// name under parentScope.
        /// </summary>
        private void CheckIsUnique(Item parentScope)
        {
            var nameDialog = (ValueDialog<string>)NameDialog;
            var namespaceDialog = (ValueDialog<string>)NamespaceDialog;
            var versionDialog = (ValueDialog<string>)VersionDialog;

            if (!String.IsNullOrEmpty(nameDialog.Value))
            {
                var testCodeUnitScaffold = FactoryPrototype.Create("codeunit", CodeUnitProperties.CodeUnitKindProperty, this.SelectedCodeUnitKind.GetValueOrDefault()).Instantiate<Item>();
                CodeVersion parsedVersion = null;
                // Unparseable version text clears the error and stops here, leaving the format
                // problem to the version field's own validator.
                if (!String.IsNullOrEmpty(versionDialog.Value) && !CodeVersion.TryParse(versionDialog.Value, out parsedVersion))
                {
                    CheckUniqueErrorMessage = string.Empty;
                    return;
                }

                string nspace = null;
                // An empty namespace is passed on as null.
                if (!String.IsNullOrEmpty(namespaceDialog.Value))
                    nspace = namespaceDialog.Value;

                var invalidDeclarationFullName = CanonicalCompoundIdentifier.Create(RALROVO.SharkPLC.Compiler.Compiler.ParseName(ProjectModelRules.DetermineCodeUnitDeclarationFullName(testCodeUnitScaffold, nameDialog.Value, nspace, parsedVersion, parentScope.ParentsAndSelfFirstOrDefault("project").Get(ProjectProperties.ProjectKind))), false);
                if (!SolutionRules.IsUnique(
                    invalidDeclarationFullName,
                    CodeUnitProperties.DeclarationFullNameProperty,
                    testCodeUnitScaffold,
                    parentScope))
                {
                    CheckUniqueErrorMessage = GT._("CodeUnit with this declaration already exists");
                    return;
                }
            }
            // Reached with an empty name or a unique declaration; clearing the message lets
            // UpdateResult produce a result again.
            CheckUniqueErrorMessage = String.Empty;
        }
    }
}
