/*
 * Backs a CSV export dialog: each supplied column rule is wrapped in an ExportItemColumnView whose
 * Visible flag the user toggles, and the dialog gathers output path, separator key, header, footer
 * and overwrite choices into one ExportItemDialogResult. Changes to Visible, OutputPath,
 * ColumnSeparator or OverwriteExisting rerun UpdateResult. UpdateResult clears the published
 * result, checks the path and the column selection, and republishes the same shared result object
 * only when every check passes. IncludeHeader and IncludeFooter write straight into that shared
 * object, so they need no revalidation. The SelectPath command opens a save dialog seeded from the
 * current path and writes the chosen file name back to OutputPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Win32;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    // class wrapper for Checkbox selected
    
    public class ExportItemColumnView : PropertyChangedNotifierBase
    {
        /// <summary>
        /// Column rule this view stands for; UpdateResult copies it into the result's Columns only
        /// while Visible is true.
        /// </summary>
        private ResourceColumnDataGridRules m_WrappedItem;

        private bool m_Visible;
        private string m_Header;

        public bool Visible
        {
            get => m_Visible;
            // The owning ExportItemDialog subscribes to PropertyChanged and rebuilds its result
            // when "Visible" is reported.
            set => DoPropertyChange(ref m_Visible, "Visible", value);
        }

        public string Header
        {
            get
            {
                // Computed on first read and cached, so HeaderGenerator runs at most once per
                // view; a null header object and a null ToString result both become an empty
                // string.
                if (m_Header == null)
                {
                    object wrapHead = m_WrappedItem.HeaderGenerator();
                    if (wrapHead == null)
                    {
                        m_Header = string.Empty;
                    }
                    else
                    {
                        m_Header = wrapHead.ToString() ?? string.Empty;
                    }
                }

                return m_Header;
            }
        }

        public ResourceColumnDataGridRules WrappedItem
        {
            get => m_WrappedItem;
        }

        /// <summary>
        /// The view always starts visible, so every column is selected until the user clears it.
        /// </summary>
        public ExportItemColumnView(ResourceColumnDataGridRules wrappedItem, bool visible = true)
        {
            m_WrappedItem = wrappedItem;
            m_Visible = true;
        }
    }

    public class ExportItemDialog : DialogLogicBase<ExportItemDialogResult>, ILocallyCommandable, ICommandable
    {
        /// <summary>
        /// Keys accepted by ColumnSeparator; UpdateResult maps them to ';', a tab and ','
        /// respectively.
        /// </summary>
        public const string SeparatorKey_Semicolon = "semicolon";
        public const string SeparatorKey_Tabulator = "tabulator";
        public const string SeparatorKey_Comma = "comma";
        /// <summary>
        /// Static, so shared by all dialog instances; the constructor takes its starting
        /// ColumnSeparator key from it.
        /// </summary>
        private static string m_LastSeparatorKey = SeparatorKey_Semicolon;

        private string m_ErrorMessage;
        private string m_HintMessage;

        private string m_ColumnSeparatorString;
        private bool m_OverwriteExisting;
        /// <summary>
        /// One result object reused across updates: the properties read and write it directly, and
        /// UpdateResult hands this same instance to Result once validation passes.
        /// </summary>
        private ExportItemDialogResult m_Result;

        private ObservableCollectionImpl<ExportItemColumnView>
            m_Children = new ObservableCollectionImpl<ExportItemColumnView>();

        private string m_SaveDialogTitle;

        public string OutputPath
        {
            get => m_Result.OutputPath;
            set
            {
                m_Result.OutputPath = value;
                RaisePropertyChanged("OutputPath");
            }
        }

        /// <summary>
        /// Holds one of the SeparatorKey_ strings, not the separator character itself; any other
        /// string makes UpdateResult throw.
        /// </summary>
        public string ColumnSeparator
        {
            get => m_ColumnSeparatorString;
            set => DoPropertyChange(ref m_ColumnSeparatorString, "ColumnSeparator", value);
        }

        /// <summary>
        /// Writes straight into the shared result and, like IncludeFooter, is not in the
        /// OnPropertyChanged revalidation list, since neither flag can make the result invalid.
        /// </summary>
        public bool IncludeHeader
        {
            get => m_Result.IncludeHeader;
            set
            {
                m_Result.IncludeHeader = value;
                RaisePropertyChanged("IncludeHeader");
            }
        }

        public bool IncludeFooter
        {
            get => m_Result.IncludeFooter;
            set
            {
                m_Result.IncludeFooter = value;
                RaisePropertyChanged("IncludeFooter");
            }
        }
        

        public bool OverwriteExisting
        {
            get => m_OverwriteExisting;
            set => DoPropertyChange(ref m_OverwriteExisting, "OverwriteExisting", value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
        }


        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, "HintMessage", value);
        }

        public ObservableCollectionImpl<ExportItemColumnView> Children
        {
            get => m_Children;
        }

        /// <summary>
        /// False when the dialog was built with no columns; UpdateResult then accepts an empty
        /// selection instead of reporting "No columns selected".
        /// </summary>
        public bool HasSelectableColumns
        {
            get => m_Children.Count > 0;
        }

        /// <summary>
        /// One view is built per rule and subscribed before it is added, so every Visible change
        /// reaches OnColumnViewPropertyChanged; a null title falls back to the translated default.
        /// </summary>
        public ExportItemDialog(string saveDialogTitle, string defaultPath,
            IEnumerable<ResourceColumnDataGridRules> columns)
        {
            m_Result = new ExportItemDialogResult();

            foreach (var resourceColumnDataGridRules in columns)
            {
                var vw = new ExportItemColumnView(resourceColumnDataGridRules);
                vw.PropertyChanged += OnColumnViewPropertyChanged;
                m_Children.Add(vw);
            }
            
            m_SaveDialogTitle = saveDialogTitle ?? GT._("Export Item");
            
            // Placeholder until UpdateResult fills in the visible columns.
            m_Result.Columns = new ResourceColumnDataGridRules[0];
            
            m_Result.IncludeHeader = true;

            m_Result.OutputPath = defaultPath;
            m_ColumnSeparatorString = m_LastSeparatorKey;

            // Runs the first validation so HasResult and the messages match the defaults; an empty
            // or relative defaultPath leaves an "Invalid path" error here.
            UpdateResult();
            
            CommandList.AddRange(
                new RoutedCommandModel<object>(ExportItemDialogCommands.SelectPath,
                    async param =>
                    {
                        var saveDialog = new SaveFileDialog
                        {
                            Title = m_SaveDialogTitle,
                            DefaultExt = "csv",
                            Filter = GT._("Comma separated values file|*.csv|All Files|*.*")
                        };

                        FileInfo outputFile;
                        // Only a rooted path that is not a directory seeds the dialog; otherwise
                        // it opens with its own default folder and no file name.
                        if (TryGetFileInfo(OutputPath, out outputFile))
                        {
                            saveDialog.InitialDirectory = outputFile.DirectoryName.WithoutExtendedPrefix();
                            saveDialog.FileName = outputFile.Name;
                        }

                        var saveResult = await saveDialog.ShowAsync();
                        // Writing through OutputPath rather than m_Result raises the change
                        // notification that the dialog revalidates on.
                        if (saveResult.HasValue)
                        {
                            this.OutputPath = (saveResult.Value as SaveFileDialog).FileName;
                        }
                    }, p => true)
                );
        }

        private void OnColumnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Visible affects the selected columns, so other property changes of a column
            // view are ignored.
            if ("Visible".Equals(e.PropertyName))
            {
                UpdateResult();    
            }
        }
        
        

        /// <summary>
        /// The base notification runs first, then the result is rebuilt for the three properties
        /// whose values UpdateResult checks.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case "OutputPath":
                case "ColumnSeparator":
                case "OverwriteExisting":
                    UpdateResult();
                    break;
            }
        }

        private void UpdateResult()
        {
            // Clears the published result and both messages first, so each early return below
            // leaves HasResult false with at most one error message set.
            HasResult = false;
            Result = null;
            HintMessage = null;
            ErrorMessage = null;


            FileInfo outputFileInfo;
            
            // The key is mapped before any path check, so the shared result's separator is updated
            // even when validation later fails.
            switch (m_ColumnSeparatorString)
            {
                case SeparatorKey_Tabulator:
                    m_Result.ColumnSeparator = '\t';
                    break;
                case SeparatorKey_Semicolon:
                    m_Result.ColumnSeparator = ';';
                    break;
                case SeparatorKey_Comma:
                    m_Result.ColumnSeparator = ',';
                    break;
                default:
                    throw new Exception($"Unknown separator {m_ColumnSeparatorString}");
            }


            if (!TryGetFileInfo(OutputPath, out outputFileInfo))
            {
                ErrorMessage = SH.Format(GT._("Invalid path '{0}' for output file"), OutputPath);
                return;
            }

            // An existing file passes only with OverwriteExisting; a new file needs its parent
            // directory to exist already, since nothing here creates it. Example: C:\Exports\a.csv
            // with no C:\Exports folder reports "Invalid path".
            if (outputFileInfo.Exists)
            {
                if (!OverwriteExisting)
                {
                    ErrorMessage = SH.Format(GT._("File is already present on path '{0}'"),
                        outputFileInfo.GetUserFriendlyPath());
                    return;
                }
            }
            else if (outputFileInfo.Directory == null || !outputFileInfo.Directory.Exists)
            {
                ErrorMessage = SH.Format(GT._("Invalid path '{0}' for output file"), OutputPath);
                return;
            }

            // Keeps the order of Children, so the exported columns follow the order in which the
            // rules were supplied.
            var selectedColumns = new List<ResourceColumnDataGridRules>(m_Children.Count);
            for (var index = 0; index < m_Children.Count; index++)
            {
                if (m_Children[index].Visible)
                {
                    selectedColumns.Add(m_Children[index].WrappedItem);
                }
            }

            if (selectedColumns.Count == 0 && HasSelectableColumns)
            {
                ErrorMessage = GT._("No columns selected");
                return;
            }

            // Columns is filled before Result is assigned and HasResult comes last, so anyone
            // reacting to HasResult sees a complete result.
            m_Result.Columns = selectedColumns.ToArray();

            Result = m_Result;

            HasResult = true;
        }

        /// <summary>
        /// Returns true only for a non-empty, rooted path that FileInfo accepts and that is not an
        /// existing directory; the file itself need not exist. On a false return outputFile may
        /// still hold a FileInfo, so callers must go by the return value alone.
        /// </summary>
        public static bool TryGetFileInfo(string fullFileName, out System.IO.FileInfo outputFile)
        {
            outputFile = null;

            if (String.IsNullOrEmpty(fullFileName))
            {
                return false;
            }

            if (!Path.IsPathRooted(fullFileName))
            {
                // Filename must always be with path to file.
                return false;
            }

            // Escape folder names starting with ".".
            fullFileName = FilePathHelpers.GetEscapedSafePath(fullFileName);

            try
            {
                outputFile = new FileInfo(fullFileName);
                // Attributes reports -1 when nothing exists at the path, so the Directory bit is
                // tested only for an existing entry; an existing folder is rejected as an output
                // file.
                if (outputFile.Attributes != (FileAttributes) (-1)
                    && (outputFile.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    return false;
                }
            }
            catch
            {
                // Any exception from building the FileInfo or reading its attributes, such as one
                // caused by invalid characters in the path, counts as an invalid path.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detaches the handlers added in the constructor so the column views stop calling
        /// UpdateResult on a disposed dialog.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();
            foreach (ExportItemColumnView exportItemColumnView in m_Children)
            {
                exportItemColumnView.PropertyChanged -= OnColumnViewPropertyChanged;
            }
        }
    }
}
