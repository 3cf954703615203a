/*
 * Lets gadgets bound to a variable write that binding as ",UID|Size|Offset"; the out overload also
 * returns the variable's type section.
 */
using System.Text;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public abstract class LinkedGadgetTerminalTextTemplateExportPartBase : TerminalTextTemplateExportPartBase
    {
        protected void Write_Link(IHmiTextGadget target, StringBuilder builder, TerminalTextTemplateExporter parent, PropertyDefinitionBase<HmiLinkBase> linkProp)
        {
            DataTypeSection typeSection;
            Write_Link(target, builder, parent, linkProp, out typeSection);
        }
        protected virtual void Write_Link(IHmiTextGadget target, StringBuilder builder, TerminalTextTemplateExporter parent, PropertyDefinitionBase<HmiLinkBase> linkProp, out DataTypeSection typeSection)
        {
            typeSection = null;

            var link = target.Get(linkProp);
            var linkDesc = parent.GetOffsetData(link);
            // Registration happens before the validity check, so a link that cannot be resolved is
            // still registered with the exporter; only the written field depends on the check.
            parent.RegisterVariable(target, linkProp, linkDesc);

            if (linkDesc == null || !linkDesc.IsCorrect) return;

            typeSection = linkDesc.TypeSection;
            // For example UID 7, Size 4, Offset 12 appends ",7|4|12"; an unresolved link appends
            // nothing and leaves typeSection null.
            builder.AppendFormat(",{0}|{1}|{2}", linkDesc.UID, linkDesc.Size, linkDesc.Offset);
        }
    }
}
