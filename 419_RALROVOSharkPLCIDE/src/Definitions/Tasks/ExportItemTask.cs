using System;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (no part declares it; written from its callers: the channel/device table export, which
    /// builds it on the dialog's result and a hardware editor, and 332's IEC104 export, which writes its
    /// rows through FormatCsvToBuffer/GetCharBytes, and 375's alarm log export, which takes its CreateHeader; the task name is the one ExportItemTaskMetadata
    /// translates): the editor's rows written to the chosen file, one line per row, the chosen columns'
    /// cell texts (CellStringFormat) joined by the chosen separator, the column headers before and after
    /// the rows when asked, as 375's alarm log export writes its table.
    /// </summary>
    public static class ExportItemTask
    {
        public const string ExportItemTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportItemTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<ExportItemDialogResult, HwEditor>> Bundle
            = new TaskBundleDefinition<TaskBundleParameters, Tuple<ExportItemDialogResult, HwEditor>>(ExportItemTaskKey);

        [Task(ExportItemTaskKey)]
        private static void ExportItemImplementation(TaskBundleParameters param, Tuple<ExportItemDialogResult, HwEditor> args)
        {
            var result = args.Item1;
            var rows = args.Item2.FlatView.ToArray();
            var header = result.Columns.Select(GetHeader).ToArray();

            ExportItemDialog.TryGetFileInfo(result.OutputPath, out var outputFile);
            char[] charBuffer = null;
            byte[] byteBuffer = null;
            var failed = false;
            try
            {
                FileAccessLock.PerformActionSafe(outputFile, fs =>
                {
                    if (fs == null)
                        throw new FileNotFoundException(string.Empty, outputFile.FullName);
                    fs.Position = 0;
                    fs.SetLength(0);

                    Action<string[]> writeLine = values =>
                    {
                        var length = FormatCsvToBuffer(ref charBuffer, result.ColumnSeparator, values);
                        length = GetCharBytes(ref byteBuffer, charBuffer, length, Encoding.UTF8);
                        fs.Write(byteBuffer, 0, length);
                    };

                    if (result.IncludeHeader)
                        writeLine(header);
                    foreach (var row in rows)
                        writeLine(result.Columns.Select(column => CellStringFormat.GetCellStringFormat(column, row)).ToArray());
                    if (result.IncludeFooter)
                        writeLine(header);
                }, FileMode.Create, FileAccess.Write, FileShare.None, GT._("Error during export of Item"),
                (option, e) =>
                {
                    if (option == ExceptionHandlingOption.Throw)
                        e.ThrowPreserved();
                });
            }
            catch (Exception)
            {
                failed = true;
            }

            TaskInstance.Current.OperationResult = failed ? TaskOperationResult.Failed : TaskOperationResult.Completed;
        }

        /// <summary>The chosen columns' headers joined by the separator (375's alarm log export writes it so).</summary>
        public static string CreateHeader(Option<ExportItemDialogResult> dialogResult, string separator)
        {
            return string.Join(separator, dialogResult.Value.Columns.Select(GetHeader));
        }

        /// <summary>A column's header text, as the export dialog shows it (an absent one as empty).</summary>
        private static string GetHeader(ResourceColumnDataGridRules column)
        {
            return column.HeaderGenerator == null ? string.Empty : Convert.ToString(column.HeaderGenerator());
        }

        /// <summary>
        /// One CSV line (the values joined by the separator, a null value as empty, then a line break) into
        /// the buffer, grown when too small; gives the number of characters written.
        /// </summary>
        public static int FormatCsvToBuffer(ref char[] charBuffer, char columnSeparator, params string[] values)
        {
            var line = string.Join(columnSeparator.ToString(), values.Select(value => value ?? string.Empty)) + Environment.NewLine;
            if (charBuffer == null || charBuffer.Length < line.Length)
                charBuffer = new char[line.Length];
            line.CopyTo(0, charBuffer, 0, line.Length);
            return line.Length;
        }

        /// <summary>
        /// The first charCount characters of the buffer encoded into the byte buffer, grown when too
        /// small; gives the number of bytes.
        /// </summary>
        public static int GetCharBytes(ref byte[] byteBuffer, char[] charBuffer, int charCount, Encoding encoding)
        {
            var byteCount = encoding.GetByteCount(charBuffer, 0, charCount);
            if (byteBuffer == null || byteBuffer.Length < byteCount)
                byteBuffer = new byte[byteCount];
            return encoding.GetBytes(charBuffer, 0, charCount, byteBuffer, 0);
        }
    }
}
