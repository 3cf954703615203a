using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    /// <summary>
    /// Helpers for splitting a time-program variable into its week, exception and output parts.
    /// </summary>
    public static class TPGExportHelpers
    {
        /// <summary>
        /// Calculates the actual variable offsets for tvg as stored inside the binary,
        /// since binary contains complex tvg-structures that are actually plain variables for the hmi.
        /// </summary>
        /// <param name="tpgData">
        /// The offset data of the tpg var.
        /// </param>
        /// <param name="valueData">
        /// The offset data of the tpg-value var.
        /// </param>
        /// <param name="outputData">
        /// The offset data of the tpg-output var.
        /// </param>
        /// <param name="exceptionsData">
        /// The offset data of the tpg-exceptions var.
        /// </param>
        /// <param name="weekLength">
        /// length in bytes of the week part of the tpg
        /// </param>
        /// <param name="weekOffset">
        /// offset in bytes relative to <see cref="tpgData"/> of the week part
        /// </param>
        /// <param name="excLength">
        /// length in bytes of the exception part of the tpg
        /// </param>
        /// <param name="excOffset">
        /// offset in bytes relative to <see cref="tpgData"/> of the exception part
        /// </param>
        /// <param name="outLength">
        /// length in bytes of the output part of the tpg
        /// </param>
        /// <param name="outOffset">
        /// offset in bytes relative to <see cref="tpgData"/> of the output part
        /// </param>
        /// <returns>
        /// <b>true</b> in case of success, otherwise <b>false</b>.
        /// </returns>
        public static bool CalculateTPGInnerOffsets(HmiOffsetData tpgData, HmiOffsetData[] valueData,
                                                    HmiOffsetData[] outputData, HmiOffsetData exceptionsData,
                                                    out uint weekLength, out uint weekOffset,
                                                    out uint excLength, out uint excOffset,
                                                    out uint outLength, out uint outOffset)
        {
            // All outputs are zeroed first so that every early false return leaves defined values.
            weekLength = 0;
            weekOffset = 0;
            excLength = 0;
            excOffset = 0;
            outLength = 0;
            outOffset = 0;
            if(tpgData == null || !tpgData.IsCorrect)
                return false;
            if(exceptionsData != null && exceptionsData.IsCorrect)
            {
                // Offsets are made relative to the tpg start, e.g. exceptions at 140 with tpg at
                // 100 gives 40. A missing or incorrect exceptions entry leaves both exception
                // outputs at zero without failing.
                excOffset = exceptionsData.Offset - tpgData.Offset;
                excLength = exceptionsData.Size;
            }
            // since tpg has remanent variable containing whole tpg data and one containing
            // just the value part, substract the value part to obtain the tpg itself
            // since the value data equals the week data seek first entry of value data array
            // and only use if only if not done yet
            bool correct = false;
            // Only the first correct value entry is used; later entries are ignored.
            foreach (var val in valueData)
            {
                if(val != null && val.IsCorrect)
                {
                    correct = true;
                    weekOffset = val.Offset - tpgData.Offset;
                    weekLength = val.Size;
                    break;
                }
            }
            // Without any correct value entry the whole calculation fails.
            if(!correct)
                return false;
            // in case the tpg has a definied output the output must be fetched
            correct = true;
            foreach (var output in outputData)
            {
                if(output != null && output.IsCorrect)
                {
                    correct = true;
                    outOffset = output.Offset - tpgData.Offset;
                    outLength = output.Size;
                    break;
                }
            }
            return correct;
        }
    }

    /// <summary>
    /// Implementation of part serializing tpg gadgets.
    /// </summary>
    public abstract class TpgGadgetTerminalTextTemplateExportPartBase 
        : LinkedGadgetTerminalTextTemplateExportPartBase
    {

        protected override void Write_Link(IHmiTextGadget target, StringBuilder builder,
                                           TerminalTextTemplateExporter parent,
                                           PropertyDefinitionBase<HmiLinkBase> linkProp, 
                                           out DataTypeSection typeSection)
        {
            // link export shall only export 1 link into the xml, since tpg variables must be processed in a special way
            typeSection = null;
            // The main link is registered even when its offset data is missing, so the exporter
            // can still check the gadget's variables.
            HmiLinkBase link = linkProp.Get(target);
            HmiOffsetData tpgData = parent.GetOffsetData(link);
            // register variable since variables shall match up to gadget data, since no proper syntax checks is done anymore we shall provide enough
            // data to check and fix outselves for more complex gadgets
            parent.RegisterVariable(target, linkProp, tpgData); 
            // Without correct offset data nothing is written and typeSection stays null.
            if(tpgData == null || !tpgData.IsCorrect)
                return;
            typeSection = tpgData.TypeSection;
            // create iterable link info to be able to construct a generic method
            var valLinks = HmiExportConstants.CreateTpgValueVariableLinks(link).ToArray();
            var outLinks = HmiExportConstants.CreateTpgOutVariableLinks(link).ToArray();
            var excLink = HmiExportConstants.CreateTpgExceptionsVariablePath(link);
            var valueOffsets = new HmiOffsetData[valLinks.Length];
            var outputOffsets = new HmiOffsetData[outLinks.Length];
            // Every value and output candidate is registered, including ones without offset data,
            // before any is chosen.
            for (int i = 0; i < valLinks.Length; ++i)
            {
                valueOffsets[i] = parent.GetOffsetData(valLinks[i]);
                parent.RegisterVariable(target, HmiTextGadgetProperties.TpgValueLinkProperty, valueOffsets[i]);
            }
            for (int i = 0; i < outLinks.Length; ++i)
            {
                outputOffsets[i] = parent.GetOffsetData(outLinks[i]);
                parent.RegisterVariable(target, HmiTextGadgetProperties.TpgOutputLinkProperty, outputOffsets[i]);
            }
            HmiOffsetData excOffset = null;
            // not all tpgs have exception output, seek a valid offset and register this var as well if applicable
            if (excLink != null)
            {
                excOffset = parent.GetOffsetData(excLink);
                parent.RegisterVariable(target, HmiTextGadgetProperties.TpgExceptionsLinkProperty, excOffset);
            }
            uint weekLength, weekOffset, excLength, excOffset1, outLength, outOffset;
            // If the inner offsets cannot be derived, nothing is written for the link.
            if (!TPGExportHelpers.CalculateTPGInnerOffsets(tpgData, 
                                                           valueOffsets, outputOffsets, excOffset,
                                                           out weekLength, out weekOffset, 
                                                           out excLength, out excOffset1, 
                                                           out outLength, out outOffset))
                return;
            // offset of week is relative to tpg, the export can only write relative to itself
            // however the week offsetdata is relative to the binary, so it needs to be adjusted
            weekOffset = weekOffset + tpgData.Offset;
            // The relative offsets are turned back into absolute ones, e.g. relative 40 with tpg
            // at 100 gives 140. A zero exception or output part thus reports the tpg's own offset.
            excOffset1 = excOffset1 + tpgData.Offset;
            outOffset = outOffset + tpgData.Offset;
            // first argument is the uid of the tpg
            builder.AppendFormat(",{0}|{1}|{2}|{3}|{4}", tpgData.UID, weekLength, weekOffset, excLength, excOffset1);
            // write definition of the tpg
            Write_Connection(builder, target, HmiTextGadgetProperties.Link, parent);
            // write definition of the output
            builder.AppendFormat(",{0}|{1}|{2}", tpgData.UID, outLength, outOffset);
        }
    }

}
