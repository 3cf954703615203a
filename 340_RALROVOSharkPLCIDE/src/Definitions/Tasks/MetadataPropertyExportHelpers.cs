/*
 * Collects the property definitions and value formatters that the global container exports for the
 * metadata section. It decides whether a variable's property value differs from its declaration,
 * then writes accepted values into an XML metadata node as an attribute or a child element. Each
 * written value is also recorded in a per-part extension table keyed by variable path. A separate
 * resolver finds where a field's metadata value sits in a metadata document: first on the owning
 * variable's part, then on the parent type's field, then on the declared type. The three static
 * caches are built lazily and share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.DataStructures.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.Xml;
using Type = System.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    ///     Static helpers to support exporting property values to be written to the ExecutableImage metadata section
    ///     Responsible for loading and caching the exportable properties and
    ///     returning  a dictionary of the first property that is registered for the section ID
    ///     (only one property can currently export to a given section due to inability to create composite metadata
    ///     from multiple properties).
    /// </summary>
    public static class MetadataPropertyExportHelpers
    {
        public const string ExportToMetadataSectionKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection";

        /// <summary>
        /// The one lock that guards all three caches, so building any one of them serialises with
        /// the others.
        /// </summary>
        static private readonly object m_Locker = new object();

        /// <summary>
        /// Filled once, on the first call to GetMetadataProperties, and never rebuilt afterwards.
        /// </summary>
        private static Dictionary<PropertyDefinitionBase, IVariableMetadataSectionPropertyMetadata> m_Cache;
        /// <summary>
        /// Grows by one entry for each new property value type that GetComparer sees; it is only
        /// read or written while the lock is held.
        /// </summary>
        private static Dictionary<Type, Func<object, object, bool>> m_CompareCache;
        /// <summary>
        /// Keyed by each exported formatter's FormatterKey; WriteMetadataValue looks entries up
        /// through info.ValueFormatterKey.
        /// </summary>
        private static Dictionary<string, MetadataPropertyValueFormatter> m_Formatters;

        /// <summary>
        /// The outer null test avoids taking the lock once the cache exists. The inner test stops a
        /// thread that waited on the lock from loading the exports a second time.
        /// </summary>
        public static Dictionary<PropertyDefinitionBase, IVariableMetadataSectionPropertyMetadata> GetMetadataProperties()
        {
            if (m_Cache == null)
            {
                try
                {
                    Monitor.Enter(m_Locker);
                    if (m_Cache == null)
                    {
                        // ToDictionary throws when two exports yield the same definition instance;
                        // the field then stays null, so the next call tries the load again.
                        m_Cache = GlobalContext.Container.GetExports<PropertyDefinitionBase, IVariableMetadataSectionPropertyMetadata>("RALROVO.SharkPLC.IDE.Definitions.Tasks.MetadataSectionProperty").ToDictionary(l => l.Value, l => l.Metadata);
                    }
                }
                finally
                {
                    Monitor.Exit(m_Locker);
                }
            }

            return m_Cache;
        }

        /// <summary>
        /// Uses the same double-checked load as GetMetadataProperties, under the same lock.
        /// </summary>
        private static Dictionary<string, MetadataPropertyValueFormatter> GetFormatters()
        {
            if (m_Formatters == null)
            {
                try
                {
                    Monitor.Enter(m_Locker);
                    if (m_Formatters == null)
                    {
                        // Two formatters registered with the same FormatterKey make ToDictionary
                        // throw, which leaves the cache null for a later retry.
                        m_Formatters = GlobalContext.Container.GetExports<MetadataPropertyValueFormatter, IVariableMetadataSectionPropertyFormatterMetadata>("RALROVO.SharkPLC.IDE.Definitions.Tasks.MetadataSectionPropertyFormatter").ToDictionary(l => l.Metadata.FormatterKey, l => l.Value);
                    }
                }
                finally
                {
                    Monitor.Exit(m_Locker);
                }
            }

            return m_Formatters;
        }

        /// <summary>
        /// For library elements the property definition decides on its own what counts as a default
        /// value; no comparison happens here.
        /// </summary>
        public static bool TryGetNonDefaultValue(PropertyDefinitionBase prop, LibraryElement libraryElement, out object value)
        {
            return prop.TryGetNonDefaultValue(libraryElement, out value);
        }

        public static bool TryGetNonDefaultValue(PropertyDefinitionBase prop, VariableModel vm, out object value)
        {
            // The cast yields null when the model wraps something other than a Variable, and that
            // case takes the first branch below.
            Variable variable = vm.Variable as Variable;

            // Non-Variable models, constant literals, and variables whose parent element is a
            // Program or a Namespace use the property's own default test. Every other variable is
            // compared against its declaration.
            if (variable == null || variable.VarKind == Variable.Kind.ConstantLiteral ||
                variable.ParentElement is Program || variable.ParentElement is RALROVO.SharkPLC.Compiler.STLib.Namespace)
            {
                return prop.TryGetNonDefaultValue(vm, out value);
            }
            else
            {
                // Always return a value of each property defined for this model... 
                // We only need to record the value if each variableModel has different metadata properties to the 
                // VariableDeclarationInitData object.
                object initialValue = prop.Get(variable);
                // value receives the instance value even when it equals the declared one. The
                // return value alone tells the caller whether to export it.
                object actualValue = prop.Get(vm);
                value = actualValue;

                // Example: declared value 5 and instance value 5 make the comparer return true, so
                // the method returns false. An instance value of 7 returns true, with value = 7.
                return !GetComparer(prop).Invoke(actualValue, initialValue);
            }
        }

        /// <summary>
        /// Builds a comparer for the property's value type by closing the generic Compare over that
        /// type and wrapping it in FastMethodInfo. The result is cached per type, so reflection
        /// runs once for each type.
        /// </summary>
        private static Func<object, object, bool> GetComparer(PropertyDefinitionBase prop)
        {
            Type valueType = prop.PropertyValueType;
            Monitor.Enter(m_Locker);
            if (m_CompareCache == null)
            {
                m_CompareCache = new Dictionary<Type, Func<object, object, bool>>();
            }

            Func<object, object, bool> comparer;
            if (!m_CompareCache.TryGetValue(valueType, out comparer))
            {
                // First throws InvalidOperationException if no generic method named Compare
                // exists, so that method must keep its name and stay generic.
                var methodInfo =
                    typeof(MetadataPropertyExportHelpers).GetMethods(System.Reflection.BindingFlags.NonPublic |
                                                                     System.Reflection.BindingFlags.Static)
                        .First(x => x.Name == "Compare" && x.IsGenericMethod);
                methodInfo = methodInfo.MakeGenericMethod(new[] {valueType});
                var fmi = new FastMethodInfo(methodInfo);

                comparer = (a, b) => (bool) fmi.Invoke(null, new[] {a, b});
                m_CompareCache.Add(valueType, comparer);
            }

            Monitor.Exit(m_Locker);
            return comparer;
        }

        // ReSharper disable once UnusedMember.Local
        private static bool Compare<TType>(TType a, TType b)
        {
            // For reference types two nulls compare equal. Types that implement IEquatable<T> use
            // that implementation; otherwise Object.Equals decides.
            return EqualityComparer<TType>.Default.Equals(a, b);
        }

        /// <summary>
        /// The branch is chosen by the declared valueType, not the runtime type of value.
        /// XmlConvert gives locale-independent text, so a double 1.5 becomes "1.5" even where the
        /// comma is the decimal separator.
        /// </summary>
        public static string ToXmlString(Type valueType, object value)
        {
            // Cannot use XmlConvert.ToString(object, string) as that will not serialize 
            // userStates data correctly, which expects 'true' as lowercase.
            if (valueType == typeof (string))
            {
                // A null string value passes through as null.
                return (string) value;
            }

            if (valueType == typeof (double))
            {
                return XmlConvert.ToString((double) value);
            }

            if (valueType == typeof (decimal))
            {
                return XmlConvert.ToString((decimal) value);
            }

            if (valueType == typeof (sbyte))
            {
                return XmlConvert.ToString((sbyte) value);
            }

            if (valueType == typeof (short))
            {
                return XmlConvert.ToString((short) value);
            }

            if (valueType == typeof (char))
            {
                return XmlConvert.ToString((char) value);
            }

            if (valueType == typeof (int))
            {
                return XmlConvert.ToString((int) value);
            }

            if (valueType == typeof (byte))
            {
                return XmlConvert.ToString((byte) value);
            }

            if (valueType == typeof (ushort))
            {
                return XmlConvert.ToString((ushort) value);
            }

            if (valueType == typeof (uint))
            {
                return XmlConvert.ToString((uint) value);
            }

            if (valueType == typeof (ulong))
            {
                return XmlConvert.ToString((ulong) value);
            }

            if (valueType == typeof (float))
            {
                return XmlConvert.ToString((float) value);
            }

            if (valueType == typeof (long))
            {
                return XmlConvert.ToString((long) value);
            }

            if (valueType == typeof (Guid))
            {
                return XmlConvert.ToString((Guid) value);
            }

            if (valueType == typeof (TimeSpan))
            {
                return XmlConvert.ToString((TimeSpan) value);
            }

            if (valueType == typeof (DateTimeOffset))
            {
                return XmlConvert.ToString((DateTimeOffset) value);
            }

            if (valueType == typeof (DateTime))
            {
                // Converting to UTC first makes a Local value and a Utc value for the same instant
                // produce identical text. ToUniversalTime treats an Unspecified kind as local
                // time.
                return XmlConvert.ToString(((DateTime) value).ToUniversalTime(), XmlDateTimeSerializationMode.Utc);
            }

            if (typeof (Enum).IsAssignableFrom(valueType))
            {
                // Enums are written by member name, for example "Red", and combined flags as "A,
                // B", rather than as their numeric values.
                return value.ToString();
            }

            // Reached only by types not matched above; for those, null produces null instead of
            // text.
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        /// <summary>
        /// Picks an optional formatter and makes sure the part has a VlistExtension. It writes the
        /// value under parentNode as an attribute or as a child element, depending on
        /// info.Attribute. For variable models it also records the final text under variablePath.
        /// </summary>
        public static void WriteMetadataValue(DeployTaskParameters param, IIdentifier variablePath, XmlNode parentNode, WBXmlDocument parentDocument, PropertyDefinitionBase prop, IVariableMetadataSectionPropertyMetadata info, bool isVariableModel, object value)
        {
            Dictionary<string, VlistExtension> vlistExtensions = param.MetadataExtensions;
            string propertyName = info.PartName;
            MetadataPropertyValueFormatter formatter = null;

            if (!string.IsNullOrEmpty(info.ValueFormatterKey))
            {
                // An unregistered key leaves formatter null, and the value then falls back to
                // ToXmlString.
                GetFormatters().TryGetValue(info.ValueFormatterKey, out formatter);
            }

            VlistExtension vlistExt;
            // The first write for a part name creates its extension with that info's Priority.
            // Later writes for the same part reuse it and do not change the priority.
            if (!vlistExtensions.TryGetValue(propertyName, out vlistExt))
            {
                vlistExt = new VlistExtension(info.Priority);
                vlistExt.Keys.Add(propertyName);
                vlistExtensions[propertyName] = vlistExt;
            }

            if (info.Attribute)
            {
                // The attribute is named after the part and has no prefix or namespace.
                XmlAttribute valueAttribute = parentDocument.CreateAttribute("", info.PartName,  "");

                if (formatter != null)
                {
                    formatter.FormatAttribute(valueAttribute, parentDocument, prop, value);
                }
                else
                {
                    valueAttribute.Value = ToXmlString(prop.PropertyValueType, value);
                }

                parentNode.Attributes.Append(valueAttribute);

                if (isVariableModel)
                {
                    // The text is read back after formatting, so whatever a formatter wrote is
                    // what gets recorded. The indexer replaces any earlier entry for the same
                    // path.
                    vlistExt.Values[variablePath] = new[] {valueAttribute.Value};
                }
            }
            else
            {
                XmlElement valueElement = parentDocument.CreateElement("", info.PartName, "");

                if (formatter != null)
                {
                    formatter.FormatElement(valueElement, parentDocument, prop, value);
                }
                else
                {
                    // The text is written through InnerText, because setting Value on an XmlElement
                    // throws InvalidOperationException.
                    valueElement.InnerText = ToXmlString(prop.PropertyValueType, value);
                }

                // The element is appended under parentNode, so repeated calls for the same part
                // add sibling elements with the same name.
                parentNode.AppendChild(valueElement);

                if (isVariableModel)
                {
                    // InnerText joins the text of all child nodes a formatter may have added, so
                    // the recorded value is their concatenation.
                    vlistExt.Values[variablePath] = new[] { valueElement.InnerText };
                }
            }
        }

        /// <summary>
        /// Returns a relative path with F1A predicates in resolvedPath and true when metadataPath
        /// is found. It tries three stages: the part at offset on the top-level variable's node,
        /// the matching field in the parent's type, and finally the resolved or declared type node.
        /// </summary>
        public static bool TryResolveVariableInstaceMetadataPath(string metadataPath, VariableModel variableModel, uint offset, UidMapper mapper, MetadataDocument metadataDocument, out string resolvedPath)
        {
            /* This implementation assumes that the metadata for metadata variables will be always be included in the parent type within the metadata document.
             * 
             * This is because the declarations for fields in complex types will not be added to the list of variables.
             */
            resolvedPath = null;

            // Lookups in the document start from the top-level variable, because field
            // declarations have no variable node of their own.
            VariableModel parent = variableModel.VariableModelParentOrSelf;

            IIdentifier fullName = parent.GetFullNameIdent();
            // uint.MaxValue is the not-found default, so a name with no UID ends the search at
            // once.
            uint uid = mapper.GetUidByFqName(fullName.EscapedValue, uint.MaxValue);

            if (uid == uint.MaxValue)
            {
                return false;
            }

            // Example: UID 12 gives "/metadata/variables/v[@id='12']".
            string varPath = $"/metadata/variables/v[@id='{uid}']";
            XmlNode variableNodeMetadataDoc = metadataDocument.SelectSingleNode(varPath);

            if (variableNodeMetadataDoc == null)
            {
                return false;
            }

            // Example: offset 4 selects parts/p[@offset='4'] under that variable node.
            var partPath = $"parts/p[@offset='{offset}']";
            XmlNode partNodeMetadategDoc = variableNodeMetadataDoc.SelectSingleNode(partPath);

            if (partNodeMetadategDoc != null)
            {
                XmlNode valueNode = partNodeMetadategDoc.SelectSingleNode(metadataPath);
                if (valueNode != null)
                {
                    // With UID 12, offset 4 and metadataPath "x" this yields
                    // "variables/v[F1A=12]/parts/p[F1A=4]/x".
                    resolvedPath = $"variables/v[F1A={uid}]/parts/p[F1A={offset}]/{metadataPath}";
                    return true;
                }
            }

            // it is not defined at the declaration level, so try the type
            // try and find the type node... direct lookup on uid
            string typeId = null;
            // A model with no Parent skips the parent-type stage and goes straight to the
            // declared-type lookup.
            VariableModel parentType = variableModel.Parent;

            if (parentType != null)
            {
                string parentTypeId = null;

                // The tId attribute of the variable node describes the parent's type only when the
                // immediate parent is the top-level variable itself.
                if (parentType == parent)
                {
                    var typeIdAttr = variableNodeMetadataDoc.SelectSingleNode("@tId");

                    if (typeIdAttr != null)
                    {
                        parentTypeId = typeIdAttr.Value;
                    }
                }

                // if the value is not supplied by querying the variable model node, then get it from the VariableModel itself.
                if (string.IsNullOrEmpty(parentTypeId))
                {
                    // Deeper parents have no variable node, so their type UID comes from the
                    // mapper using the type's full name.
                    LibraryElement parentModelType = parentType.Type;

                    if (parentModelType != null)
                    {
                        IIdentifier typeFqName = parentModelType.FullNameIdentifier;
                        uint typeUid = mapper.GetUidByFqName(typeFqName.EscapedValue, uint.MaxValue);

                        if (typeUid != uint.MaxValue)
                        {
                            parentTypeId = typeUid.ToString();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(parentTypeId))
                {
                    string parentTypePath = $"/metadata/types/t[@id='{parentTypeId}']";
                    XmlNode typeNode = metadataDocument.SelectSingleNode(parentTypePath);

                    if (typeNode != null)
                    {
                        // parent node found... now we need to check whether we're a struct or not.

                        var fieldPath = $"structured/fields/f[@name='{variableModel.FieldName}']";
                        // Fields are matched by FieldName inside the parent type's structured
                        // field list.
                        XmlNode fieldNode = typeNode.SelectSingleNode(fieldPath);

                        if (fieldNode != null)
                        {
                            // look for value in parent
                            if (fieldNode.SelectSingleNode(metadataPath) != null)
                            {
                                // The field is found by name, but the returned path selects it by
                                // offset, for example
                                // "types/t[F1A=7]/structured/fields/f[F1A='4']/x".
                                resolvedPath = $"types/t[F1A={parentTypeId}]/structured/fields/f[F1A='{offset}']/{metadataPath}";
                                return true;
                            }
                            else
                            {
                                // cannot find it in the parent type, so retry the type hierarchy
                                XmlNode typeIdAttr = fieldNode.SelectSingleNode("@tId");
                                
                                // The field's own tId becomes the type to search next. Without it,
                                // typeId stays empty and the fallback below decides.
                                if (typeIdAttr != null)
                                {
                                    typeId = typeIdAttr.Value;
                                }
                                else
                                {
                                    typeId = null;
                                }
                            }
                        }
                    }
                }
            }

            // if we've not yet found a metadata value, then we should use the declared type directly from the model typeinformation.
            if (string.IsNullOrEmpty(typeId))
            {
                // Only the top-level variable can take its type from the tId of its own variable
                // node.
                if (parent == variableModel)
                {
                    var typeIdAttr = variableNodeMetadataDoc.SelectSingleNode("@tId");

                    if (typeIdAttr != null)
                    {
                        typeId = typeIdAttr.Value;
                    }
                }

                // if we've still not got a value, use the declared type to check the metadata doc
                if (string.IsNullOrEmpty(typeId))
                {
                    // Last resort: the UID of the model's declared type. If the mapper does not
                    // know that type, the search fails.
                    IIdentifier typeFqName = variableModel.Type.FullNameIdentifier;
                    uint typeUid = mapper.GetUidByFqName(typeFqName.EscapedValue, uint.MaxValue);

                    if (typeUid == uint.MaxValue)
                    {
                        return false;
                    }

                    typeId = typeUid.ToString();
                }
            }

            // The value has to sit directly under the type node; no further type hierarchy is
            // followed from here.
            string declaredTypePath = $"/metadata/types/t[@id='{typeId}']";
            XmlNode declaredTypeMetadataDocumentNode = metadataDocument.SelectSingleNode(declaredTypePath);

            // check whether that type we have is type data
            if (declaredTypeMetadataDocumentNode != null)
            {
                // look for value in parent
                if (declaredTypeMetadataDocumentNode.SelectSingleNode(metadataPath) != null)
                {
                    // Example: typeId 7 and metadataPath "x" give "types/t[F1A=7]/x".
                    resolvedPath = $"types/t[F1A={typeId}]/{metadataPath}";
                    return true;
                }
                // else, fall through... there's nothing specified so just return false.
            }

            return false;
        }
    }

    /// <summary>
    /// Base for formatters the container exports under a FormatterKey. WriteMetadataValue calls
    /// FormatAttribute or FormatElement depending on the part's Attribute flag, then records the
    /// node's resulting text.
    /// </summary>
    public abstract class MetadataPropertyValueFormatter
    {
        protected MetadataPropertyValueFormatter()
        {
        }

        /// <summary>
        /// Receives an attribute that is not yet attached to a parent; WriteMetadataValue appends
        /// it to the node after this call returns.
        /// </summary>
        public abstract void FormatAttribute(XmlAttribute valueAttribute, WBXmlDocument parentDocument, PropertyDefinitionBase property, object value);

        /// <summary>
        /// Receives an element that is not yet attached to a parent and must fill it with text or
        /// child nodes; the caller appends it afterwards.
        /// </summary>
        public abstract void FormatElement(XmlElement valueElement, WBXmlDocument parentDocument, PropertyDefinitionBase prop, object value);
    }
}
