/*
 * Dialog logic for choosing a file name and a folder for a definition export. Two child value
 * dialogs hold and validate the name and the location, and the Name and Location properties read
 * and write their values. A change in either child, or in ReplaceFile, reruns UpdateResult.
 * UpdateResult checks the children in order, then refuses an existing .txt or .zip file of the
 * same name unless ReplaceFile is set, and only then publishes an ExportDefinitionResult with
 * HasResult true. A Browse command lets the user pick the folder.
 */
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog
{
   public class ExportDefinitionDialog : CompoundDialogLogic<ExportDefinitionResult>, ICommandable
   {
      #region Fields
      /// <summary>
      /// These child dialogs back the Name and Location properties and do the validation for them.
      /// </summary>
      ValueDialog<string> m_FileNameDialog;
      ValueDialog<string> m_LocationDialog;
      string m_ErrorMessage;
      bool m_ReplaceFile;
      #endregion //Fields

      #region Public properties
      #region Caption

      /// <summary>
      /// Gets or sets caption
      /// </summary>
      public string Caption { get; set; }
      #endregion //Caption

      #region Name

      /// <summary>
      /// Gets or sets name
      /// </summary>
      public string Name
      {
         get { return m_FileNameDialog.Value; }
         set
         {
            m_FileNameDialog.Value = value;
            RaisePropertyChanged("Name");
         }
      }
      #endregion //Name

      #region Location

      /// <summary>
      /// Gets or sets location
      /// </summary>
      public string Location
      {
         get { return m_LocationDialog.Value; }
         set
         {
            m_LocationDialog.Value = value;
            RaisePropertyChanged("Location");
         }
      }


      #endregion //Location

      #region ErrorMessage

      /// <summary>
      /// Gets or sets error message
      /// </summary>
      public string ErrorMessage
      {
         get { return m_ErrorMessage; }
         set
         {
            m_ErrorMessage = value;
            RaisePropertyChanged("ErrorMessage");
         }
      }
      #endregion //ErrorMessage

      #region ReplaceFile

      /// <summary>
      /// Gets or sets ReplaceFile
      /// </summary>
      public bool ReplaceFile
      {
         get { return m_ReplaceFile; }
         set
         {
            DoPropertyChange(ref m_ReplaceFile, "ReplaceFile", value);
            // The existence check in UpdateResult depends on this flag, so the result is
            // recomputed on every set.
            UpdateResult();
         }
      }
      #endregion //ReplaceFile

      #endregion //Public properties

      #region Construction
      /// <summary>
      /// Initializes a new instance of the <see cref="ExportDefinitionDialog"/> class.
      /// </summary>
      public ExportDefinitionDialog(string defaultFileName)
      {
         Caption = GT._("Export Definition");

         // Both children are created before Location is assigned below, because the Location
         // setter writes straight into m_LocationDialog.
         m_FileNameDialog = ValueDialog<string>.Create(Resources.Strings.FileName,
                                                       SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidateFileName);

         m_LocationDialog = ValueDialog<string>.Create(Resources.Strings.LocationColon,
                                                       SolutionRules.ValidateNameNotEmpty, SolutionRules.ValidatePathName);

         // The default location is the definition stream directory of the first SolutionDocument
         // found under the solution_items lookup key, or an empty string when there is none.
         var solution = GlobalContext.LookupManager.GlobalLookup["solution_items"]
            .OfType<SolutionDocument>().FirstOrDefault();
         Location = solution != null ? ItemProperties.DefinitionStreamDirectoryProperty.Get(solution) : string.Empty;

         CommandList.AddRange(new ICommand[]{
                                              new RoutedCommandModel<object>(BaseCommands.Browse, p => 
                                                 {
                                                       // The folder browser opens at the current Location,
                                                       // and the callback writes the chosen folder back
                                                       // through the Location setter.
                                                       var folderSelector = new FolderBrowserDialog { Title = Caption + @" " + GT._("location"), FolderPath = Location};
                                                       this.ShowCommonDialog(folderSelector, result => Location = result.FolderPath);
                                                 })
                                            });

         UpdateResult();

         // Attaching the children routes their property changes to OnChildPropertyChanged. Name is
         // set only after this, so a change the file name child raises for the default name also
         // reaches UpdateResult.
         AttachToChild(m_FileNameDialog);
         AttachToChild(m_LocationDialog);

         // Setting ReplaceFile runs UpdateResult again, this time with both children attached.
         ReplaceFile = false;
         Name = defaultFileName;
      }

      #endregion //Construction

      #region CompoundDialogLogic<ExportDefinitionResult> overrides
      /// <summary>
      /// Called when a property of the child has been changed.
      /// </summary>
      /// <param name="sender">The child.</param>
      /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
      protected override void OnChildPropertyChanged(IDialogLogic sender, PropertyChangedEventArgs e)
      {
         UpdateResult();
      }
      #endregion //CompoundDialogLogic<ExportDefinitionResult> overrides

      /// <summary>
      /// Update the result
      /// </summary>
      protected virtual void UpdateResult()
      {
         // HasResult is cleared first so that any early return leaves the dialog without a valid
         // result. Result itself keeps whatever it held before, so only HasResult tells whether it
         // is current.
         HasResult = false;

         // File name errors take precedence: if both children fail, only the file name's message
         // is shown.
         if (!m_FileNameDialog.HasResult)
         {
            ErrorMessage = m_FileNameDialog.ErrorMessage;
            return;
         }

         if (!m_LocationDialog.HasResult)
         {
            ErrorMessage = m_LocationDialog.ErrorMessage;
            return;
         }

         // Either extension existing counts as a clash. For example, Name "Plant" with Location
         // "C:\Export" tests C:\Export\Plant.txt and C:\Export\Plant.zip.
         Boolean fileExistsAsTXT = File.Exists(Path.Combine(Location, Name + ".txt"));
         Boolean fileExistsAsZIP = File.Exists(Path.Combine(Location, Name + ".zip"));

         if ((fileExistsAsTXT || fileExistsAsZIP) && !ReplaceFile)
         {
            ErrorMessage = GT._("A file with the given name already exists.");
            return;
         }

         // The result is built from the current Name, Location and ReplaceFile, and ErrorMessage
         // is cleared before HasResult turns true.
         Result = new ExportDefinitionResult(Name, Location, ReplaceFile);
         ErrorMessage = null;
         HasResult = true;
      }
   }
   /// <summary>
   /// Result from ExportDefinitionDialog
   /// </summary>
   public class ExportDefinitionResult
   {
      /// <summary>
      /// Gets or sets file name
      /// </summary>
      public string FileName { get; set; }
      /// <summary>
      /// Gets or sets file path
      /// </summary>
      public string Path { get; set; }
      /// <summary>
      /// Gets or sets overwrite
      /// </summary>
      public bool Overwrite { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="ExportDefinitionResult"/> class.
      /// </summary>
      /// <param name="fileName">Name of the file.</param>
      /// <param name="path">The path.</param>
      /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
      public ExportDefinitionResult(string fileName, string path, bool overwrite)
      {
         // Values are stored unchanged. UpdateResult supplies Name as the file name without an
         // extension, Location as the path and ReplaceFile as the overwrite flag.
         FileName = fileName;
         Path = path;
         Overwrite = overwrite;
      }
   }
}
