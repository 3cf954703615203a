/*
 * Base for links that point to an HMI template item by its id. The id is stored as one Url element
 * made of ValuePrefix followed by the GUID. Reading the element back creates a fresh ItemReference
 * from that GUID. The public constructor rejects null, while the deserialization-only constructor
 * leaves the reference null until ReadFrom runs. Equality and hashing follow the ItemReference.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public abstract class TemplateLinkBase : IRalrovoSerializable
    {
        public const string ValuePrefix = "template://";

        private ItemReference m_TemplateReference = null;

        public const string Value_ElementName = "Url";

        #region Public Properties
        public ItemReference TemplateReference => m_TemplateReference;
        public Guid TemplateId => m_TemplateReference?.ItemId ?? Guid.Empty;
        public Item TemplateItem => m_TemplateReference?.Element;
        /// <summary>
        /// Null when the item is unresolved or its document is not an IHmiTemplate.
        /// </summary>
        public IHmiTemplate Template => m_TemplateReference?.Element?.GetDocument() as IHmiTemplate;

        #endregion

        protected TemplateLinkBase(ItemReference templateReference)
        {
            if (templateReference == null)
                throw new ArgumentNullException(nameof(templateReference));

            m_TemplateReference = templateReference;
        }

        string IRalrovoSerializable.DefaultName => GetType().Name;
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        [Obsolete("Deserialization only constructor")]
        protected TemplateLinkBase()
        {
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            var value = reader.ReadValueAsElement<string>("http://dev.vendor.example/shark-ide-2", Value_ElementName, null);

            // A missing element or a wrong prefix throws FormatException; Guid.Parse also throws
            // FormatException when the text after the prefix is not a GUID.
            if (value == null || !value.StartsWith(ValuePrefix))
                throw new FormatException($"Invalid Url element value: '{value}'");

            var id = Guid.Parse(value.Substring(ValuePrefix.Length));
            m_TemplateReference = ItemReference.Create(id);
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            // A null reference is written with Guid.Empty, which ReadFrom turns into a reference
            // to Guid.Empty rather than null.
            writer.WriteValueAsElement("http://dev.vendor.example/shark-ide-2", Value_ElementName, $"{ValuePrefix}{m_TemplateReference?.ItemId ?? Guid.Empty}");
        }

        public override int GetHashCode()
        {
            return m_TemplateReference?.GetHashCode() ?? 0;
        }

        public override bool Equals(object obj)
        {
            var link = obj as TemplateLinkBase;
            // The static object.Equals treats two null references as equal.
            return link != null && Equals(link.m_TemplateReference, m_TemplateReference);
        }
    }
}
