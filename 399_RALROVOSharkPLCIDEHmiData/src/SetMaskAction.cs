/*
 * Stores an AND mask and a NOP mask as 64-bit unsigned values, together with a variable type, a
 * variable reference and a confirmation message. All of these are serialized as attributes after
 * the event attribute. ReadFrom and WriteTo cover the same five attributes in the same order. The
 * masks and varRef are always written, while varType and confirmationMessage are written only when
 * they hold non-whitespace text.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("2405CBED-8769-43A8-9215-EA496AE8F282")]
    public class SetMaskAction : OnEventAction, ISetMaskAction
    {
        public new const string XML_ELEMENT_setMaskAction = "setMaskAction";

        public const string XML_ATTRIBUTE_andMask = "andMask";
        public const string XML_ATTRIBUTE_nopMask = "nopMask";
        public const string XML_ATTRIBUTE_varType = "varType";
        public new const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_confirmationMessage = "confirmationMessage";

        public UInt64 AndMask { get; set; }
        public UInt64 NopMask { get; set; }
        public string VariableType { get; set; }
        public new Uri VariableReference { get; set; }
        public string ConfirmationMessage { get; set; }

        public override string DefaultName => XML_ELEMENT_setMaskAction;

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // The defaults passed are 0 for each mask and null for the type, the reference and the
            // message.
            AndMask = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_andMask, 0ul);
            NopMask = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_nopMask, 0ul);
            VariableType = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varType, defaultValue: (string)null);
            VariableReference = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, defaultValue: (Uri)null);
            ConfirmationMessage = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_confirmationMessage, defaultValue: (String)null);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_andMask, AndMask);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_nopMask, NopMask);
            // A null, empty or whitespace-only VariableType is not written, so after reloading it
            // comes back as the null default given in ReadFrom; for example, a saved "  " becomes
            // null.
            if (!String.IsNullOrWhiteSpace(VariableType))
            {
                writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varType, VariableType);
            }
            // varRef is written even when VariableReference is null, unlike SetValueAction, which
            // skips a null reference.
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, VariableReference);
            // As with varType, a blank message is dropped on save and reloads as null.
            if (!String.IsNullOrWhiteSpace(ConfirmationMessage))
            {
                writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_confirmationMessage, ConfirmationMessage);
            }
        }
    }
}
