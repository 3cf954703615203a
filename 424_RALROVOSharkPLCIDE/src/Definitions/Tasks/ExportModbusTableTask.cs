/*
 * Exports the Modbus data points under a device item into two CSV files, at paths taken from an
 * export dialog result. Input and holding registers go to one file, and coils and discrete inputs
 * go to the other. The task method groups the device's data points by Modbus function once, then
 * runs two independent write passes. Each pass truncates its file, writes a header row and then
 * one row per data point ordered by register number. Every row writer receives the same char and
 * byte buffers by ref, so whatever arrays the CSV helpers leave in them are reused across rows and
 * both files. Progress climbs from 10 to about 50 in the register pass and to about 100 in the
 * coil pass, and a failure in one pass is reported without skipping the other.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using static RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportItemTask; // FormatCsvToBuffer, GetCharBytes (419)


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class ExportModbusTableTask
    {
        public const string ExportModbusTableTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ExportMobusTableTask";

        /// <summary>
        /// Keyed by the same constant as the Task attribute below; the argument pairs the dialog
        /// result with the device item whose children are exported.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<ExportModbusTableDialogResult, Item>> Bundle = new TaskBundleDefinition<TaskBundleParameters, Tuple<ExportModbusTableDialogResult, Item>>(
            ExportModbusTableTaskKey);

        [Task(ExportModbusTableTaskKey)]
        private static void ExportModbusTableImplementation(TaskBundleParameters param, Tuple<ExportModbusTableDialogResult, Item> arg)
        {
            var (dialogResult, deviceItem) = arg;

            TaskInstance.Current.CompletionStatus = 0;
            TaskInstance.Current.OperationStatus = SH.Format(GT._("Exporting Modbus table for {0}"), deviceItem.GetName());
            var exportInfo = new ExportInfo(dialogResult.Separator, Encoding.UTF8);
            // Only children that are Items with data point parameters defined are kept; the
            // parameters are cast with as, so a non-Modbus parameters object becomes null before
            // its function is read. ToList fixes the grouping so both passes filter the same list
            // without walking the children again.
            var registersByFunction = deviceItem.Children.OfType<Item>().Where(DataPointParameters.IsDefinedFor)
                .Select(dp => (dp, DataPointParameters.Get(dp) as ModbusDataPointParameters))
                .GroupBy(pair => ModbusDataPointParameters.ModbusFunctionProperty.Get(pair.Item2))
                .ToList();

            TaskInstance.Current.CompletionStatus = 10;
            var completionStatus = TaskOperationResult.Success;
            // Both buffers start null and are shared by every header and row write in both passes.
            var buffer = ((char[]) null, (byte[]) null);
            // If a pass has no rows, step keeps its earlier value, but the loop that adds it never
            // runs.
            double step = 0;
            try
            {
                // An unusable path becomes an exception caught below, so only this pass is
                // reported as failed.
                if ( !ExportItemDialog.TryGetFileInfo(dialogResult.RegistersPath, out var registerFileInfo) )
                {
                    throw new System.IO.FileNotFoundException(string.Empty, dialogResult.RegistersPath);
                }
                // Function values other than these four are written to neither file.
                var registers = registersByFunction
                    .Where(group => group.Key == ModbusVariableType.InputRegister ||
                                    group.Key == ModbusVariableType.HoldingRegister)
                    .SelectMany(group => group)
                    .ToList();
                if ( registers.Count > 0)
                {
                    // Spreads progress over the rows so the pass ends just under 50: starting at
                    // 10 with 4 registers, step is (49.99 - 10) / 4 = 9.9975, ending at 49.99.
                    step = ( 49.99 - TaskInstance.Current.CompletionStatus ) / registers.Count;
                }
                FileAccessLock.PerformActionSafe(registerFileInfo, stream =>
                {
                    // Resetting position and length makes sure a shorter export leaves none of the
                    // file's earlier bytes behind.
                    stream.Position = 0;
                    stream.SetLength(0);
                    WriteRegistersHeader(stream, ref buffer.Item1, ref buffer.Item2, exportInfo);
                    // Rows are sorted by the stored zero-based register; OrderBy is stable, so
                    // equal registers keep their grouping order.
                    foreach (var (dp, parameters) in registers.OrderBy(pair => ModbusDataPointParameters.RegisterProperty.Get(pair.Item2)))
                    {
                        ExportRegister(stream, ref buffer.Item1, ref buffer.Item2, dp, parameters, exportInfo);
                        TaskInstance.Current.CompletionStatus += step;
                    }
                }, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, GT._("Error during register export"),
                    (option, e) =>
                    {
                        // Only the Throw option rethrows, keeping the original stack trace, so the
                        // catch below sees it; other options end the pass here with no
                        // notification and no failure status.
                        if ( option == ExceptionHandlingOption.Throw )
                        {
                            ExceptionDispatchInfo.Capture(e).Throw();
                        }
                    });
            }
            catch ( Exception e )
            {
                // The dialog is posted to the UI context instead of shown inline, and the task
                // goes on to the coil pass.
                GlobalContext.UIContext.Post(state => DialogLogicExtension.Show(new NotificationDialog(e.Message, null, null),
                    GT._("Export of Registers to file failed"), null, null), null);
                completionStatus = TaskOperationResult.Fail;
            }
            // Forced to 50 so the coil pass starts from a fixed point even if the register pass
            // failed partway or had no rows.
            TaskInstance.Current.CompletionStatus = 50;
            try
            {
                if ( !ExportItemDialog.TryGetFileInfo(dialogResult.CoilsPath, out var coilFileInfo) )
                {
                    throw new System.IO.FileNotFoundException(string.Empty, dialogResult.CoilsPath);
                }
                var coils = registersByFunction
                    .Where(group => group.Key == ModbusVariableType.Coil ||
                                    group.Key == ModbusVariableType.DiscreteInput)
                    .SelectMany(group => group)
                    .ToList();
                if ( coils.Count > 0)
                {
                    // Same scheme ending near 100: from 50 with 3 coils, step is (99.99 - 50) / 3
                    // = 16.663, ending at 99.99.
                    step = ( 99.99 - TaskInstance.Current.CompletionStatus ) / coils.Count;
                }
                FileAccessLock.PerformActionSafe(coilFileInfo, stream =>
                {
                    stream.Position = 0;
                    stream.SetLength(0);
                    WriteCoilsHeader(stream, ref buffer.Item1, ref buffer.Item2, exportInfo);
                    foreach (var (dp, parameters) in coils.OrderBy(pair => ModbusDataPointParameters.RegisterProperty.Get(pair.Item2)))
                    {
                        ExportCoil(stream, ref buffer.Item1, ref buffer.Item2, dp, parameters, exportInfo);
                        TaskInstance.Current.CompletionStatus += step;
                    }
                }, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, GT._("Error during register export"),
                    (option, e) =>
                    {
                        if ( option == ExceptionHandlingOption.Throw )
                        {
                            ExceptionDispatchInfo.Capture(e).Throw();
                        }
                    });
            }
            catch ( Exception e )
            {
                GlobalContext.UIContext.Post(state => DialogLogicExtension.Show(new NotificationDialog(e.Message, null, null),
                    GT._("Export of Coils to file failed"), null, null), null);
                completionStatus = TaskOperationResult.Fail;
            }

            // Fail if either pass failed, Success only if both completed.
            TaskInstance.Current.OperationResult = completionStatus;
            TaskInstance.Current.CompletionStatus = 100;
        }
        
        /// <summary>
        /// The seven header columns must stay in the same order as the values written by
        /// ExportRegister.
        /// </summary>
        private static void WriteRegistersHeader(System.IO.FileStream stream, ref char[] chars, ref byte[] bytes, ExportInfo exportInfo)
        {
            var values = new[]
            {
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.RegisterProperty),
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.SimpleTransformProperty),
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.ModbusFunctionProperty),
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.MappedVariableProperty),
                GT._("Type"),
                GT._("Retain"),
                MetadataProperties.DisplayName.Get(ItemProperties.NoteProperty),
            };
            // The helpers return the used lengths, so only the first length bytes are written even
            // when the buffers are longer.
            int length = FormatCsvToBuffer(ref chars, exportInfo.separator, values);
            length = GetCharBytes(ref bytes, chars, length, exportInfo.encoding);
            stream.Write(bytes, 0, length);
        }
        private static void ExportRegister(System.IO.FileStream stream, ref char[] chars, ref byte[] bytes, Item datapoint,
            ModbusDataPointParameters parameters, ExportInfo exportInfo)
        {
            // The register is stored zero-based and written one-based: a stored 0 appears as 1 in
            // the file.
            var registerStr = (1 + ModbusDataPointParameters.RegisterProperty.Get(parameters)).ToString();
            var transformType = ModbusDataPointParameters.SimpleTransformProperty.Get(parameters).GetLocalized();
            var modbusFunction = ModbusDataPointParameters.ModbusFunctionProperty.Get(parameters).GetLocalized();
            var varRef = ModbusDataPointParameters.MappedVariableProperty.Get(parameters);
            // These three helpers each return an empty string instead of failing when the mapped
            // variable is missing, so such a row still has all seven cells.
            var varIdent = GetVariableIdentifier(varRef);
            var varType = GetVariableType(varRef);
            var retained = GetIsRetain(varRef);
            var note = ItemProperties.NoteProperty.Get(datapoint);
            int length = FormatCsvToBuffer(ref chars, exportInfo.separator,
                registerStr, transformType, modbusFunction, varIdent, varType, retained, note);
            length = GetCharBytes(ref bytes, chars, length, exportInfo.encoding);
            stream.Write(bytes, 0, length);
        }
        /// <summary>
        /// Six columns, without the transform column, matching the order of values in ExportCoil.
        /// </summary>
        private static void WriteCoilsHeader(System.IO.FileStream stream, ref char[] chars, ref byte[] bytes, ExportInfo exportInfo)
        {
            var values = new[]
            {
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.RegisterProperty),
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.ModbusFunctionProperty),
                MetadataProperties.DisplayName.Get(ModbusDataPointParameters.MappedVariableProperty),
                GT._("Type"),
                GT._("Retain"),
                MetadataProperties.DisplayName.Get(ItemProperties.NoteProperty),
            };
            int length = FormatCsvToBuffer(ref chars, exportInfo.separator, values);
            length = GetCharBytes(ref bytes, chars, length, exportInfo.encoding);
            stream.Write(bytes, 0, length);
        }
        private static void ExportCoil(System.IO.FileStream stream, ref char[] chars, ref byte[] bytes, Item datapoint,
            ModbusDataPointParameters parameters, ExportInfo exportInfo)
        {
            // Same one-based numbering as in ExportRegister.
            var registerStr = (1 + ModbusDataPointParameters.RegisterProperty.Get(parameters)).ToString();
            var modbusFunction = ModbusDataPointParameters.ModbusFunctionProperty.Get(parameters).GetLocalized();
            var varRef = ModbusDataPointParameters.MappedVariableProperty.Get(parameters);
            var varIdent = GetVariableIdentifier(varRef);
            var varType = GetVariableType(varRef);
            var retained = GetIsRetain(varRef);
            var note = ItemProperties.NoteProperty.Get(datapoint);
            int length = FormatCsvToBuffer(ref chars, exportInfo.separator,
                registerStr, modbusFunction, varIdent, varType, retained, note);
            length = GetCharBytes(ref bytes, chars, length, exportInfo.encoding);
            stream.Write(bytes, 0, length);
        }

        private static string GetVariableIdentifier(VariableModelReference reference)
        {
            if ( reference == null )
            {
                return string.Empty;
            }

            // Only a null reference gives an empty cell here; unlike the type column, whether the
            // reference is resolved is not checked.
            return reference.GetFullPathIdent().OptEscapedValue;
        }

        private static string GetVariableType(VariableModelReference reference)
        {
            // An unresolved reference has no element to read a type from, so it leaves the cell
            // empty.
            if ( reference == null || !reference.IsResolved )
            {
                return string.Empty;
            }

            return reference.Element.Type.FullNameIdentifier.OptEscapedValue;
        }
        private static string GetIsRetain(VariableModelReference reference)
        {
            // The pattern fails for a null reference, a null element, or a variable that is not a
            // Variable, and each of these gives an empty cell.
            if ( !(reference?.Element?.Variable is Variable variable) )
            {
                return string.Empty;
            }

            // Writes the bool text, True only for retained persistency and False for any other
            // persistency.
            return (variable.VarPersistency == Variable.Persistency.Retain).ToString();
        }
        /// <summary>
        /// Carries the dialog's separator and the encoding the task fixes to UTF-8 into every
        /// header and row write.
        /// </summary>
        private struct ExportInfo
        {
            public char separator;
            public Encoding encoding;
            public ExportInfo(char separator, Encoding encoding)
            {
                this.separator = separator;
                this.encoding = encoding;
            }
        }
    }
}
