using System;
using System.Xml.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Adstrakter Parent für alle KParts, die Variablenlinks exportieren.
    /// </summary>
    public abstract class LinkedGadgetExporterPartBase : LcdMenuExportPartBase
    {

        /// <summary>
        /// Exportiert einen Variablenlink nach einem Standardmuster.
        /// </summary>
        /// <param name="target">Das Gadget, welches den zu exportierenden Link in linkProp hat.</param>
        /// <param name="node">Der XML-Knoten des Gadgets im LCD-Menu</param>
        /// <param name="parent">Der TextTemplateExporter.</param>
        /// <param name="linkProp">Die Property, die den Link enthält.</param>
        protected void Write_Link(IHmiTextGadget target, XElement node, HmiTextTemplateLcdMenuExporter parent, PropertyDefinitionBase<HmiLinkBase> linkProp)
        {
            // Callers that only need the attributes written use this overload; the type section is
            // dropped.
            RALROVO.SharkPLC.ImageParser.DataTypeSection typeSection;
            Write_Link(target, node, parent, linkProp, out typeSection);
        }

        /// <summary>
        /// Exportiert einen Variablenlink nach einem Standardmuster.
        /// </summary>
        /// <param name="target">Das Gadget, welches den zu exportierenden Link in linkProp hat.</param>
        /// <param name="node">Der XML-Knoten des Gadgets im LCD-Menu</param>
        /// <param name="parent">Der TextTemplateExporter.</param>
        /// <param name="linkProp">Die Property, die den Link enthält.</param>
        /// <param name="typeSection">Der TypeSection des verlinkten Types.</param>
        protected virtual void Write_Link(IHmiTextGadget target, XElement node, HmiTextTemplateLcdMenuExporter parent, PropertyDefinitionBase<HmiLinkBase> linkProp, out RALROVO.SharkPLC.ImageParser.DataTypeSection typeSection)
        {
            typeSection = null;

            // The variable is registered with the exporter even when its offset data is null or
            // not correct, so registration always happens before the early return.
            HmiLinkBase link = target.Get(linkProp);

            HmiOffsetData offsetData = parent.GetOffsetData(link);

            parent.RegisterVariable(target, linkProp, offsetData);

            // With no usable offset data the node gets no stType, size, offset or sharkVarId
            // attributes at all, and typeSection stays null.
            if (offsetData == null || !offsetData.IsCorrect) { return; }

            typeSection = offsetData.TypeSection;

            int typeID = GetVariableTypeIdFromTypeSection(offsetData.TypeSection);

            // A missing SharkVarId is written as an empty attribute, so sharkVarId is always
            // present on a linked node.
            node.Add(
                new XAttribute(RalrovoHmiSpace + "stType", typeID),
                new XAttribute(RalrovoHmiSpace + "size", offsetData.Size),
                new XAttribute(RalrovoHmiSpace + "offset", offsetData.Offset),
                new XAttribute(RalrovoHmiSpace + "sharkVarId", offsetData.SharkVarId != null ? offsetData.SharkVarId.EscapedValue : string.Empty)
                );
        }

        /// <summary>
        /// Interne Methode, um die TypeID eines Typen aus einem TypeSection zu bestimmen.
        /// </summary>
        /// <param name="typeSection">Der TypeSection.</param>
        /// <returns>Die ID des Typen.</returns>
        protected int GetVariableTypeIdFromTypeSection(RALROVO.SharkPLC.ImageParser.DataTypeSection typeSection)
        {
            // A result of -1 means the type cannot be mapped; it is also the result for any kind
            // not handled below.
            if (typeSection == null)
                return (-1);

            // TPG types are checked first; only bool, ushort and float value types are mapped, any
            // other TPG value type falls through to the checks below.
            if (typeSection.IsTPG())
            {
                RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors.IStTypeTpgDescriptor tpgDescriptor;
                if (typeSection.IsTPG(out tpgDescriptor))
                {
                    if (tpgDescriptor.ValueType.Equals(typeof(bool)))
                        return (this.GetVariableTypeId(ElementaryType.Kind.BOOL));
                    if(tpgDescriptor.ValueType.Equals(typeof(ushort)))
                        return (this.GetVariableTypeId(ElementaryType.Kind.WORD));
                    if (tpgDescriptor.ValueType.Equals(typeof(float)))
                        return (this.GetVariableTypeId(ElementaryType.Kind.REAL));
                }
            }

            // Enum types are exported as unsigned ints, ID 3.
            if (typeSection.IsEnumType())
                return this.GetVariableTypeId(ElementaryType.Kind.UINT);

            // The kind starts at 0 and is only used if TryGetElementaryTypeKind succeeds.
            ElementaryType.Kind type = 0;
            if (typeSection.TryGetElementaryTypeKind(out type))
                return this.GetVariableTypeId(type);
            else if (typeSection.IsPointerType())
                return (11); // string

            return (-1);
        }

        /// <summary>
        /// Interne Methode, die die TypeID anhand eines ELementaryType.Kind bestimmt.
        /// </summary>
        /// <param name="type">Der ElementaryType.Kind.</param>
        /// <returns>Die TypeID.</returns>
        protected int GetVariableTypeId(ElementaryType.Kind type)
        {
            switch (type)
            {
                // BOOL and SINT share the int ID with INT, so the device cannot tell these kinds
                // apart by ID.
                case ElementaryType.Kind.INT:
                case ElementaryType.Kind.BOOL:
                case ElementaryType.Kind.SINT:
                    return (1); // int

                case ElementaryType.Kind.BYTE:
                    return (2); // byte

                case ElementaryType.Kind.WORD:
                case ElementaryType.Kind.UINT:
                    return (3); // unsignedInt

                case ElementaryType.Kind.DATE_AND_TIME:
                    return (4); // dateTime

                case ElementaryType.Kind.LWORD:
                case ElementaryType.Kind.ULINT:
                    return (5); // unsignedLong

                case ElementaryType.Kind.DATE:
                    return (6); // date

                case ElementaryType.Kind.DWORD:
                case ElementaryType.Kind.UDINT:
                    return (7); // unsignedLongInt

                case ElementaryType.Kind.TIME:
                    return (8); // time

                case ElementaryType.Kind.REAL:
                    return (9); // float

                case ElementaryType.Kind.TIME_OF_DAY:
                    return (10); // timeOfDay

                // Any other kind, including signed 32- and 64-bit integers and LREAL, gets -1.
                default:
                    return (-1);
            }
        }
    }
}
