/*
 * A new-project dialog for HMI projects, built on NewProjectDialog with the extension "hmiproj".
 * Its factory methods assemble name validators: a uniqueness check against existing controllers
 * and projects, then a non-empty check, then a file-name check. The caller can choose whether the
 * dialog may be closed.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class NewHmiProjectDialog : NewProjectDialog, ICanClose
    {
        /// <summary>
        /// Uses the first SolutionDocument under "IDocument". LINQ's First throws if there is none.
        /// </summary>
        public static NewHmiProjectDialog Create(string caption, bool suppressClosing = false)
        {
            var solution = GlobalContext.LookupManager.GlobalLookup["IDocument"]
                .OfType<SolutionDocument>().First();
            return Create(caption, solution, suppressClosing);
        }

        public static NewHmiProjectDialog Create(string caption, Item solutionScope, bool suppressClosing = false)
        {
            // With a null scope, the uniqueness check always passes. Otherwise the name must
            // differ from every "controller" under the scope's first "deploy" child and every
            // "project" directly in scope. First throws if that child is missing.
            return new NewHmiProjectDialog(caption, suppressClosing,
                (name =>
                    Tuple.Create(
                        solutionScope == null
                        || (SolutionRules.IsUnique(
                                name, ItemProperties.NameProperty, "controller",
                                (Item)solutionScope.Children.WhereIsItem("deploy").First())
                            && SolutionRules.IsUnique(
                                name, ItemProperties.NameProperty, "project", solutionScope)
                            ),
                        GT._("There already is a project or controller with the given name."))),
                SolutionRules.ValidateNameNotEmpty,
                SolutionRules.ValidateFileName)
            {
                Extension = "hmiproj"
            };
        }

        protected NewHmiProjectDialog(string caption, bool suppressClosing, params Func<string, Tuple<bool, string>>[] nameValid)
            : base(caption, nameValid)
        {
            // CanClose is fixed at construction: passing suppressClosing as true makes it false.
            CanClose = !suppressClosing;
        }

        public bool CanClose { get; }
    }
}
