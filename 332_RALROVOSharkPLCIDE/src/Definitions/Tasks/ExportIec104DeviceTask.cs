/*
 * Exports the IEC 60870-5-104 data points of one device into a delimited text file, with one row
 * per point. The task method collects the device's data point children that carry IEC 104
 * parameters and sorts them by address. It fills a fixed 19-column row for each point and writes
 * an optional header and footer line. Char and byte buffers are shared by reference across every
 * line written. Columns that do not apply to a point's type hold a dash. Progress runs from 0
 * through 10 up to 100, and any exception shows a dialog on the UI context and marks the task
 * failed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.IEC60870.Resources;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.Core.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class ExportIec104DeviceTask
    {
        /// <summary>
        /// Returned by the variable helpers when a reference, element or type is absent; the
        /// not-applicable columns in the row use their own "-" literals.
        /// </summary>
        public const string MissingValue = "-";
        public const string ExportIec104DeviceTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ExportIec104DeviceTask";

        /// <summary>
        /// Shares ExportIec104DeviceTaskKey with the Task attribute on the implementation method
        /// below, so both carry the same identifier.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Iec104DeviceExportParameters> Bundle
            = new(ExportIec104DeviceTaskKey);

        [Task(
            ExportIec104DeviceTaskKey)]
        private static void ExportIec104DeviceImplementation(TaskBundleParameters param,
            Iec104DeviceExportParameters args)
        {
            var device = args.Device;

            // Progress starts at 0 and is raised to 10 once the data points are collected; the
            // rows then share the remainder.
            TaskInstance.Current.CompletionStatus = 0;
            TaskInstance.Current.OperationStatus = SH.Format(GT._("Exporting IEC104 device {0}"), device.GetName());

            // All device's data points
            var dataPointPairs = device.Children.WhereIsItem("hw.server.datapoint")
                .Where(DataPointParameters.IsDefinedFor).
                Select(dp => ((Item)dp, DataPointParameters.Get(dp) as Iec608705104DataPointParameters))
                .Where(pair => pair.Item2 != null).ToArray();

            var encoding = Encoding.UTF8;
            ExportItemDialog.TryGetFileInfo(args.Path, out var outputFile);

            TaskInstance.Current.CompletionStatus = 10;
            var failed = false;

            // Both buffers start null and are passed by ref to the CSV helpers, so each call can
            // allocate or enlarge them and later lines reuse what earlier lines left.
            char[] charBuffer = null;
            byte[] byteBuffer = null;

            // Spreads the rows over the range above 10; for example, 10 points give (99.99 - 10) /
            // 10 = 8.999 per row, ending near 99.99 before the final 100. With no points the
            // default 1.0 is never applied, because the loop has no rows.
            var step = 1.0;
            if (dataPointPairs.Length > 0)
                step = (99.99 - TaskInstance.Current.CompletionStatus) / dataPointPairs.Length;

            try
            {
                // The stream is opened with FileMode.Create, write access and FileShare.None, so
                // no other handle can share the file during the export; the last lambda decides
                // what happens to errors raised inside.
                FileAccessLock.PerformActionSafe(outputFile,
                    fs =>
                    {
                        if (fs is null)
                            throw new FileNotFoundException
                                (string.Empty, outputFile.GetUserFriendlyPath());

                        // Rewinding and truncating to zero length ensures the file holds only this
                        // export, with no leftover bytes from longer earlier content.
                        fs.Position = 0;
                        fs.SetLength(0);

                        if (args.IncludeHeader)
                            WriteHeader(fs, ref charBuffer, ref byteBuffer, args.ColumnSeparator);

                        // Export sorted by address
                        foreach (var (dataPoint, parameters) in
                            dataPointPairs.OrderBy(pair =>
                                Iec608705104DataPointParameters.AddressProperty.Get(pair.Item2)))
                        {
                            // The 19 slots must stay in the same order and count as the header
                            // array in WriteHeader; adding a column means changing both.
                            var itemValues = new string[19];

                            var type = Iec608705104DataPointParameters.TypeProperty.Get(parameters);
                            var reason = Iec608705104DataPointParameters.GroupProperty.Get(parameters);
                            // The stored group is resolved against the ASDU type before export; a
                            // resolved value of All is written as "-" below.
                            reason = Iec104Helpers.ResolveGroupType(type, reason);

                            // Address
                            itemValues[0] = Iec608705104DataPointParameters.AddressProperty.Get(parameters)
                                .ToString();
                            // The enum value's ToString form is written, not a numeric code.
                            itemValues[1] = type.ToString();

                            // Columns 2 to 4 describe the mapped variable as a path, a type name
                            // and a retain flag; the timestamp, comm error and flags variables
                            // below repeat this triple.
                            itemValues[2] = GetVariableString(
                                Iec608705104DataPointParameters.MappedVariableProperty.Get(parameters));
                            itemValues[3] = GetVariableTypeString(
                                Iec608705104DataPointParameters.MappedVariableProperty.Get(parameters));
                            itemValues[4] = GetVariableRetainState(
                                Iec608705104DataPointParameters.MappedVariableProperty.Get(parameters));

                            itemValues[5] = reason == Iec104ASDUReason.All ? "-" : reason.ToString();

                            // Spontaneous
                            itemValues[6] = (Iec104Helpers.IsSpontaneousType(type) &&
                                             Iec608705104DataPointParameters.SpontaneousProperty.Get(parameters))
                                .ToString();

                            // Time
                            itemValues[7] = Iec104Helpers.IsTimeType(type)
                                ? GetVariableString(
                                    Iec608705104DataPointParameters.TimestampVariableProperty.Get(parameters))
                                : "-";
                            // The timestamp triple is filled only for time types; every other type
                            // gets "-" in all three columns.
                            itemValues[8] = Iec104Helpers.IsTimeType(type)
                                ? GetVariableTypeString(
                                    Iec608705104DataPointParameters.TimestampVariableProperty.Get(parameters))
                                : "-";
                            itemValues[9] = Iec104Helpers.IsTimeType(type)
                                ? GetVariableRetainState(
                                    Iec608705104DataPointParameters.TimestampVariableProperty.Get(parameters))
                                : "-";

                            // CommError
                            itemValues[10] = Iec104Helpers.IsCommErrorType(type)
                                ? GetVariableString(
                                    Iec608705104DataPointParameters.CommErrorVariableProperty.Get(parameters))
                                : "-";
                            // The comm error triple is filled only when the type supports a comm
                            // error variable.
                            itemValues[11] = Iec104Helpers.IsCommErrorType(type)
                                ? GetVariableTypeString(
                                    Iec608705104DataPointParameters.CommErrorVariableProperty.Get(parameters))
                                : "-";
                            itemValues[12] = Iec104Helpers.IsCommErrorType(type)
                                ? GetVariableRetainState(
                                    Iec608705104DataPointParameters.CommErrorVariableProperty.Get(parameters))
                                : "-";

                            // Flags
                            itemValues[13] = Iec104Helpers.IsFlagsVariableType(type)
                                ? GetVariableString(
                                    Iec608705104DataPointParameters.FlagsVariableProperty.Get(parameters))
                                : "-";
                            // The flags triple is filled only when the type supports a flags
                            // variable.
                            itemValues[14] = Iec104Helpers.IsFlagsVariableType(type)
                                ? GetVariableTypeString(
                                    Iec608705104DataPointParameters.FlagsVariableProperty.Get(parameters))
                                : "-";
                            itemValues[15] = Iec104Helpers.IsFlagsVariableType(type)
                                ? GetVariableRetainState(
                                    Iec608705104DataPointParameters.FlagsVariableProperty.Get(parameters))
                                : "-";

                            // Threshold
                            itemValues[16] = Iec104Helpers.IsThresholdType(type)
                                ? GetThresholdString(Iec608705104DataPointParameters.ThresholdProperty.Get(parameters),
                                    type)
                                : "-";

                            // Interval
                            itemValues[17] = Iec104Helpers.IsIntervalType(type)
                                ? Iec608705104DataPointParameters.DefaultIntervalProperty.Get(parameters).ToString()
                                : "-";

                            // The note is the last column, and WriteHeader ends with its display
                            // name.
                            itemValues[18] = ItemProperties.NoteProperty.Get(parameters);

                            // FormatCsvToBuffer returns the end position of the formatted line in
                            // the char buffer. GetCharBytes then encodes that many chars into
                            // byteBuffer and returns the byte count, which is the only length
                            // passed to Write.
                            var endOfBufferPos =
                                ExportItemTask.FormatCsvToBuffer(ref charBuffer, args.ColumnSeparator, itemValues);
                            endOfBufferPos =
                                ExportItemTask.GetCharBytes(ref byteBuffer, charBuffer, endOfBufferPos, encoding);

                            fs.Write(byteBuffer, 0, endOfBufferPos);

                            // Advanced once per written row, so progress tracks rows completed.
                            TaskInstance.Current.CompletionStatus += step;
                        }

                        // The footer is written by WriteHeader, so it repeats the header line
                        // after the last row.
                        if (args.IncludeFooter)
                            WriteHeader(fs, ref charBuffer, ref byteBuffer, args.ColumnSeparator);
                    }, FileMode.Create, FileAccess.Write, FileShare.None, GT._("Error during export of IEC104 device"),
                    (option, e) =>
                    {
                        // Only the Throw option rethrows, with the original stack
                        // preserved; that exception then reaches the catch below.
                        if (option == ExceptionHandlingOption.Throw)
                            e.ThrowPreserved();
                    });
            }
            catch (Exception exc)
            {
                // The dialog is posted to the UI context instead of being shown directly from the
                // task code; the exception message becomes the dialog text.
                GlobalContext.UIContext.Post(_ =>
                    {
                        DialogLogicExtension.Show(new NotificationDialog(exc.Message, null, null), GT._("Export of IEC104 device to file failed"), null, null);
                    },
                    null);
                // Only this catch sets failed, and it is reached through any exception from the
                // locked write, including one rethrown by the Throw option.
                failed = true;
            }

            // The result is set after the try block, and CompletionStatus reaches 100 whether or
            // not the export failed.
            TaskInstance.Current.OperationResult = failed
                ? TaskOperationResult.Failed
                : TaskOperationResult.Completed;
            TaskInstance.Current.CompletionStatus = 100;
        }

        /// <summary>
        /// Builds the column title line and writes it through the same buffers and helpers as the
        /// data rows, always encoded as UTF-8.
        /// </summary>
        private static void WriteHeader(FileStream fs, ref char[] charBuffer, ref byte[] byteBuffer, char columnSeparator)
        {
            // The variable type and retain labels repeat after each variable column, matching the
            // four triples in the row.
            var header = new[]
            {
                Iec608705104DataPointParameters.AddressProperty.GetMetadataDisplayName(),
                Strings.IecType,

                Iec608705104DataPointParameters.MappedVariableProperty.GetMetadataDisplayName(),
                Strings.VariableType,
                Strings.Retain,

                Iec608705104DataPointParameters.GroupProperty.GetMetadataDisplayName(),

                Iec608705104DataPointParameters.SpontaneousProperty.GetMetadataDisplayName(),

                Iec608705104DataPointParameters.TimestampVariableProperty.GetMetadataDisplayName(),
                Strings.VariableType,
                Strings.Retain,

                Iec608705104DataPointParameters.CommErrorVariableProperty.GetMetadataDisplayName(),
                Strings.VariableType,
                Strings.Retain,

                Iec608705104DataPointParameters.FlagsVariableProperty.GetMetadataDisplayName(),
                Strings.VariableType,
                Strings.Retain,

                Iec608705104DataPointParameters.ThresholdProperty.GetMetadataDisplayName(),
                Iec608705104DataPointParameters.DefaultIntervalProperty.GetMetadataDisplayName(),

                ItemProperties.NoteProperty.GetMetadataDisplayName()
            };

            var endOfBufferPos =
                ExportItemTask.FormatCsvToBuffer(ref charBuffer, columnSeparator, header);
            endOfBufferPos = ExportItemTask.GetCharBytes(ref byteBuffer, charBuffer, endOfBufferPos, Encoding.UTF8);
            fs.Write(byteBuffer, 0, endOfBufferPos);
        }

        /// <summary>
        /// The threshold is first truncated according to the ASDU type. It is then formatted with
        /// the invariant culture, so 0.5 is written as "0.5" on every locale rather than "0,5".
        /// </summary>
        private static string GetThresholdString(float value, Iec104ASDUType type)
        {
            value = Iec104Helpers.TruncateThreshold(type, value);
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetVariableString(VariableModelReference reference)
        {
            if (reference is null)
                return MissingValue;
            // The variable's full path identifier is written in its escaped form when escaping
            // applies.
            return reference.GetFullPathIdent().OptEscapedValue;
        }

        private static string GetVariableTypeString(VariableModelReference reference)
        {
            // A null reference, element or type all yield MissingValue through the
            // null-conditional chain.
            var type = reference?.Element?.Type;
            if (type is null)
                return MissingValue;
            return type.FullNameIdentifier.OptEscapedValue;
        }

        private static string GetVariableRetainState(VariableModelReference reference)
        {
            // Writes True only for Retain persistency and False for any other persistency. When
            // the element is not a Variable, the method falls through to MissingValue.
            if (reference?.Element?.Variable is Variable variable)
                return (variable.VarPersistency == Variable.Persistency.Retain).ToString();
            return MissingValue;
        }
    }
}
