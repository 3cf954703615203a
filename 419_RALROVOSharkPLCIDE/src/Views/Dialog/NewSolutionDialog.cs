/*
 * Two dialogs built on the project dialog: one creates a solution and one saves a solution under a
 * new path, both using the "ssn" extension and starting in the last solution location kept in
 * settings. Each extends UpdateResult so that, whenever the base logic reports a valid result, the
 * chosen location is written back to settings. The save variant also repoints the save contract's
 * definition stream paths at the new solution file and rebuilds a preview list showing where each
 * item, document and standalone part would be written.
 */
using System;
using System.Linq;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using System.IO;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class NewSolutionDialog : NewProjectDialog
    {
        /// <summary>
        /// Besides the shared name and file name checks, a solution may not be named "plc" in any
        /// letter case.
        /// </summary>
        public NewSolutionDialog()
            : base(GT._("New solution"),
                SolutionRules.ValidateNameNotEmpty,
                SolutionRules.ValidateFileName,
                (name) => 
                { return Tuple.Create(!string.Equals(name, "plc", StringComparison.InvariantCultureIgnoreCase), SH.Format(GT._("Solution name {0} is not allowed."), name)); }
                )
        {
            this.Extension = "ssn";
            this.Location = SettingsService.Current.Settings.Get(SolutionSettingsProperties.LastSolutionLocation);
        }

        protected override void UpdateResult()
        {
            // The location is stored each time the result is valid, not only when the dialog is
            // confirmed.
            base.UpdateResult();

            if (HasResult)
            {
                SettingsService.Current.Settings.Set(SolutionSettingsProperties.LastSolutionLocation, this.Location);
            }
        }
    }

    public class SaveSolutionAsDialog : NewProjectDialog
    {
        /// <summary>
        /// Preview rows of a label and a target path, rebuilt on every valid update.
        /// </summary>
        public IObservableList<Tuple<string, string>> HintDetailed { get; private set; }

        public SaveSolutionAsDialog()
            : base(GT._("Save solution"),
                SolutionRules.ValidateNameNotEmpty,
                SolutionRules.ValidateFileName)
        {
            this.Extension = "ssn";
            this.Location = SettingsService.Current.Settings.Get(SolutionSettingsProperties.LastSolutionLocation);
            this.HintDetailed = new RALROVO.Core.Collections.ObservableCollectionImpl<Tuple<string, string>>();
        }

        protected override void UpdateResult()
        {
            base.UpdateResult();

            if (HasResult)
            {
                SettingsService.Current.Settings.Set(SolutionSettingsProperties.LastSolutionLocation, this.Location);

                // Paths are reset before the solution path is set, so the preview below reflects
                // the newly chosen solution path rather than paths left from an earlier update.
                SaveCommandContract.ResetDefinitionStreamPaths();
                SaveCommandContract.SetDefinitionStreamPath(SaveCommandContract.Solution, this.Result.Path);

                this.HintDetailed.Clear();
                bool definedInSubTree = false;
                foreach (var item in SaveCommandContract.ItemsToSave)
                {
                    // Tracks whether this item already got a row, so standalone parts of an item
                    // with neither stream path still get an item header row with an empty path.
                    definedInSubTree = false;
                    if (ItemProperties.DefinitionStreamPathProperty.IsDefinedFor(item))
                    {
                        this.HintDetailed.Add(Tuple.Create<string, string>("item " + item.GetName(), SaveCommandContract.GetDefinitionStreamPath(item)));
                        definedInSubTree = true;
                    }
                    if (ItemProperties.DocumentStreamPathProperty.IsDefinedFor(item))
                    {
                        // Documents are placed in the directory of the item's nearest definition
                        // stream.
                        this.HintDetailed.Add(Tuple.Create<string, string>("-> doc " + item.GetName(),
                            Path.Combine(SaveCommandContract.GetNearestDefinitionStreamDirectory(item), SolutionRules.DetermineDocumentName(item))));
                        definedInSubTree = true;
                    }
                    if (MetadataProperties.StandaloneParts.IsDefinedFor(item))
                    {
                        var standaloneParts = MetadataProperties.StandaloneParts.Get(item);
                        if (!definedInSubTree && standaloneParts.Count() > 0)
                            this.HintDetailed.Add(Tuple.Create<string, string>("item " + item.GetName(), ""));
                        foreach (var standalonePart in standaloneParts)
                        {
                            // Each part path joins the nearest definition directory, the part's
                            // relative path and its document name.
                            this.HintDetailed.Add(Tuple.Create<string, string>("-> part " + standalonePart.PersistentDocumentProperty.ShortName,
                                Path.Combine(SaveCommandContract.GetNearestDefinitionStreamDirectory(item), standalonePart.GetRelativePath(item), SolutionRules.DetermineDocumentName(item, standalonePart))));
                        }
                    }
                }

                // The message names the directory that holds the chosen solution file.
                this.HintMessage = GT._("The items in the solution will be saved under the path:") + Environment.NewLine + Path.GetDirectoryName(this.Result.Path);
            }
        }
    }
}
