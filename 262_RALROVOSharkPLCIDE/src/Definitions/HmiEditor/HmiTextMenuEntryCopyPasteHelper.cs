/*
 * Captures an HMI text menu entry for copy and paste by storing it as an XML string instead of a
 * live object, so each paste can rebuild a fresh copy. The constructor records the entry's type,
 * its index in the template unless told not to, that string, and the parent template's reference.
 * WriteTo and ReadFrom move those values through the RALROVO serializer, and the public
 * DeserializeWrappedObject turns the string back into an entry. When the first read throws,
 * reading repairs known older XML forms in place and retries once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    // We specify id to be future-proof against potential type renames
    [SerializationGuid("CE93CAE7-F08F-4528-AE26-9AE64149A191")]
    public class HmiTextMenuEntryCopyPasteHelper : IRalrovoSerializable  
    {
        /// <summary>
        /// Carried only through WriteTo and ReadFrom. The constructor never sets it, and WriteTo
        /// leaves it out when it is null or empty.
        /// </summary>
        public IEnumerable<HmiTemplateInfo> TemplateInformations { get; set; }

        /// <summary>
        /// Set from the live entry in the constructor, or resolved from its stored name in
        /// ReadFrom. It stays null for a null target or a name that cannot be resolved.
        /// </summary>
        public Type WrappedObjectType { get; private set; }
        public IDeferredReference AssociatedSourceReference => this.m_AssociatedSourceReference;
        public string DefaultName => this.GetType().Name;
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        HmiTextMenuEntry m_WrappedObject;
        IDeferredReference m_AssociatedSourceReference;
        string m_SerializedWrappedObject;
        /// <summary>
        /// Null means no index was captured, either because withoutIndex was true or because the
        /// value read back was absent.
        /// </summary>
        int? m_OldIndex = null;

        public HmiTextMenuEntryCopyPasteHelper(HmiTextMenuEntry target, bool withoutIndex = false)
        {
            // A null target leaves every field at its default. The serialized string stays null,
            // so a later DeserializeWrappedObject returns null instead of throwing.
            if (target == null)
            {
                return;
            }
            this.WrappedObjectType = target.GetType();
            m_WrappedObject = target;
            if (!withoutIndex)
            {
                this.m_OldIndex = target.GetIndexInTemplate();
            }
            // We serialize the wrapped object to be able to create several independent copies of it
            this.m_SerializedWrappedObject = SerializeWrappedObject(target);

            // For reference resolution we need a reference
            var sourceT = target.ParentTemplate;
            // Without a parent template the reference stays null, and WriteTo then omits it.
            if (sourceT != null)
                this.m_AssociatedSourceReference = sourceT.AssociatedReference;
        }

        public HmiTextMenuEntryCopyPasteHelper()
		{
		}

        /// <summary>
        /// Writes the entry as the abstract root WrappedObject. Both flushes run before ToString so
        /// that no buffered XML is missing from the returned string.
        /// </summary>
        private static string SerializeWrappedObject(HmiTextMenuEntry wrappedObject)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter))
                {
                    var serializationParameters = new SerializationParameters();
                    var ralrovoSerializer = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer(xmlWriter, serializationParameters);
                    ralrovoSerializer.WriteAbstractRoot("model-copy-namespace", "WrappedObject", wrappedObject);
                    xmlWriter.Flush();
                    stringWriter.Flush();
                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Reads the entry back under the same namespace and root name the writer used, and passes
        /// parameters through to the read. A null or empty string yields null, and because of the
        /// as cast, a root of another type also yields null.
        /// </summary>
        private static HmiTextMenuEntry DeserializeWrappedObject(string serializedWrappedObject, HmiTextTemplate targetTemplate, params object[] parameters)
        {
            if (string.IsNullOrEmpty(serializedWrappedObject))
            {
                return null;
            }

            using (var stringReader = new StringReader(serializedWrappedObject))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    var serializationParameters = new SerializationParameters();
                    var ralrovoSerializer = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer(xmlReader, serializationParameters);
                    HmiTextMenuEntry deserializedTMenuEntry;
                    try
                    {
                        deserializedTMenuEntry = ralrovoSerializer.ReadAbstractRoot("model-copy-namespace", "WrappedObject", parameters) as HmiTextMenuEntry;
                    }
                    catch (Exception)
                    {
                        // The repair needs the XML document the serializer had loaded. If there is
                        // none, there is nothing to repair and the original exception is rethrown.
                        var fileDocument = ralrovoSerializer.Document;
                        if (fileDocument == null)
                        {
                            throw;
                        }
                        // If the exception wasn't thrown in SerializationTask, we try to fix things here
                        // This is okay and faster, since this avoids a perform updates - as we already know we have a copy that needs updating

                        bool needRefresh = false;
                        // LinkUpdateTask
                        if (Module.HmiLinkUpdateTask.CheckTextMenuEntry(fileDocument.Root, true))
                        {
                            // A missing target template falls back to HmiTemplateType.Unknown for
                            // the link fix. If a check matches but its fix fails, the first
                            // exception is rethrown unchanged.
                            if (!Module.HmiLinkUpdateTask.FixTextMenuEntry(fileDocument.Root, targetTemplate?.TemplateType ?? HmiTemplateType.Unknown, true))
                            {
                                throw; // If the fixing failed, we give up.
                            }
                            needRefresh = true;
                        }

                        // HmiStateMappingsRefactorFix
                        if (HmiStateMappingsRefactorFix.CheckTextMenuEntry(fileDocument.Root, true))
                        {
                            if (!HmiStateMappingsRefactorFix.FixTextMenuEntry(fileDocument.Root, true))
                            {
                                throw; // If the fixing failed, we give up.
                            }
                            needRefresh = true;
                        }

                        // We only try again if we changed something; otherwise the original exception was not one of which we know how to deal.
                        if (needRefresh)
                        {
                            // The second read runs over the repaired in-memory document, not the
                            // original string. It is not guarded, so any failure here propagates
                            // to the caller.
                            ralrovoSerializer = new RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer(fileDocument, serializationParameters);
                            deserializedTMenuEntry = ralrovoSerializer.ReadAbstractRoot("model-copy-namespace", "WrappedObject", parameters) as HmiTextMenuEntry;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    return deserializedTMenuEntry;
                }
            }
        }

        /// <summary>
        /// Returns the captured index together with an entry rebuilt from the stored string. Each
        /// call deserializes again, so repeated calls produce separate objects.
        /// </summary>
        public HmiTextMenuEntry DeserializeWrappedObject(HmiTextTemplate targetTemplate, out int? oldIndex, params object[] parameters)
        {
            oldIndex = this.m_OldIndex;
            return DeserializeWrappedObject(this.m_SerializedWrappedObject, targetTemplate, parameters);
        }

        /// <summary>
        /// Every element is read with a null default, so data lacking an element leaves that member
        /// null. A missing or empty type name leaves WrappedObjectType as it was.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            var serializedWrappedObjectType = reader.ReadValueAsElement<string>("deferred-serializer-namespace", "WrappedObjectType", null);
            if (!string.IsNullOrEmpty(serializedWrappedObjectType))
            {
                // Passing false makes Type.GetType return null instead of throwing when the stored
                // type no longer resolves.
                this.WrappedObjectType = Type.GetType(serializedWrappedObjectType.GetNameWithAssemblyName(), false);
            }
            this.m_SerializedWrappedObject = reader.ReadValueAsElement<string>("deferred-serializer-namespace", "SerializedWrappedObject", null);
            this.m_OldIndex = reader.ReadValueAsElement<int?>("deferred-serializer-namespace", "OldIndex", null);
            this.m_AssociatedSourceReference = reader.ReadAbstractObject("deferred-serializer-namespace", "AssociatedSourceReference", null) as IDeferredReference;
            this.TemplateInformations = reader.ReadListOfObjects<HmiTemplateInfo>("http://dev.plcvendor.example/shark-ide-2", "templateInfo");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement<string>("deferred-serializer-namespace", "WrappedObjectType", this.WrappedObjectType?.NameWithAssemblyName());
            writer.WriteValueAsElement<string>("deferred-serializer-namespace", "SerializedWrappedObject", this.m_SerializedWrappedObject);
            writer.WriteValueAsElement<int?>("deferred-serializer-namespace", "OldIndex", this.m_OldIndex);
            // A reference that does not implement IRalrovoSerializable is not written, so after a
            // write and read AssociatedSourceReference comes back null.
            if (this.m_AssociatedSourceReference is IRalrovoSerializable)
            {
                writer.WriteAbstractObject("deferred-serializer-namespace", "AssociatedSourceReference", (this.m_AssociatedSourceReference as IRalrovoSerializable));
            }
            if (this.TemplateInformations != null && this.TemplateInformations.Any())
            {
                writer.WriteListOfObjects("http://dev.plcvendor.example/shark-ide-2", "templateInfo", TemplateInformations);
            }
        }
    }
}
