using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.Xml
{
    public class RalrovoXmlSerializer : IReader, IWriter
    {
        /// <summary>The type the SCADA schema pages are stored under (the schemas module (234) saves them as "sch" and removes them by this).</summary>
        public const string c_FileNameExtension = "sch";

        #region private fields

        internal const string ReferencesNamespace = "http://dev.example/serialization/references";

        private string m_FileName;
        private Stream m_Stream;
        private SerializationParameters m_SerializationParameters;
        private bool m_GenericsAllowed;
        private XmlReader m_XmlReader;
        private XmlWriter m_XmlWriter;
        private XDocument m_Document;
        private XElement m_CurrentElement;

        private static IDictionary<Guid, Type> m_AbstractObjectIdentifications = new Dictionary<Guid, Type>();

        private Dictionary<string, IRalrovoSerializable> m_DeserializedObjects;
        private Dictionary<string, IRalrovoSerializable> m_ObjectsToRead;

        internal const string InvalidRef = "";

        internal static XName TypeReferenceAttributeName;
        internal static XName DefReferenceAttributeName;
        internal static XName RefReferenceAttributeName;
        internal static XName GenericAttributeName;
        internal static XName NullElementName;

        #endregion

        #region public properties

        public XDocument Document => m_Document;

        public XElement CurrentElement => m_CurrentElement;

        #endregion

        #region constructors, init

        /// <summary>
        /// The r:* names are built once. The table is filled from every assembly loaded at that
        /// moment. Assemblies loaded later need an explicit Populate call, or their GUIDs are
        /// reported as unknown.
        /// </summary>
        static RalrovoXmlSerializer()
        {
            TypeReferenceAttributeName = XNamespace.Get(ReferencesNamespace) + "type";
            DefReferenceAttributeName = XNamespace.Get(ReferencesNamespace) + "def";
            RefReferenceAttributeName = XNamespace.Get(ReferencesNamespace) + "ref";
            GenericAttributeName = XNamespace.Get(ReferencesNamespace) + "generic";
            NullElementName = XNamespace.Get(ReferencesNamespace) + "null";
            PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
        }

        /// <summary>
        /// Common constructor part
        /// </summary>
        private RalrovoXmlSerializer(SerializationParameters serializationParameters, bool genericsAllowed)
        {
            Indent = true;
            m_Document = null;
            m_GenericsAllowed = genericsAllowed;
            m_SerializedObjects = new Dictionary<IRalrovoSerializable, SerializationInfo>();
            m_ExistingNamespaces = new Dictionary<string, bool>();
            m_DeserializedObjects = new Dictionary<string, IRalrovoSerializable>();
            m_ObjectsToRead = new Dictionary<string, IRalrovoSerializable>();
            m_SerializationParameters = serializationParameters ?? new SerializationParameters();
        }

        /// <summary>
        /// Creates serializer for saving to a file.
        /// </summary>
        /// <param name="fileName">Name of a file. This method DOES NOT do any checking!</param>
        /// <param name="serializationParameters">Any external parameters needed for (de)serialization. See also <see cref="Serialization.Miscellaneous.SerializationProcessData"/></param>
        public RalrovoXmlSerializer(string fileName, SerializationParameters serializationParameters = null)
            : this(serializationParameters, false)
        {
            m_FileName = fileName;
        }

        /// <summary>
        /// Creates serializer for saving to a stream.
        /// </summary>
        /// <param name="str">Stream - we expect, that it will be in xml format</param>
        /// <param name="serializationParameters">Any external parameters needed for (de)serialization. See also <see cref="Serialization.Miscellaneous.SerializationProcessData"/></param>
        public RalrovoXmlSerializer(Stream str, SerializationParameters serializationParameters = null)
            : this(serializationParameters, false)
        {
            m_Stream = str;
        }

        /// <summary>
        /// Creates serializer for deserializing from a <see cref="XmlReader"/>
        /// </summary>
        /// <param name="str">XML reader</param>
        /// <param name="serializationParameters">Any external parameters needed for (de)serialization. See also <see cref="Serialization.Miscellaneous.SerializationProcessData"/></param>
        public RalrovoXmlSerializer(XmlReader str, SerializationParameters serializationParameters = null)
            : this(serializationParameters, false)
        {
            m_XmlReader = str;
        }

        /// <summary>
        /// Creates serializer for serializing to a <see cref="XmlWriter"/>
        /// </summary>
        /// <param name="str">XML writer</param>
        /// <param name="serializationParameters">Any external parameters needed for (de)serialization. See also <see cref="Serialization.Miscellaneous.SerializationProcessData"/></param>
        public RalrovoXmlSerializer(XmlWriter str, SerializationParameters serializationParameters = null)
            : this(serializationParameters, false)
        {
            m_XmlWriter = str;
        }

        /// <summary>
        /// Creates serializer for deserializing from a XDocument
        /// </summary>
        /// <param name="document">A XDocument with content</param>
        /// <param name="serializationParameters">Any external parameters needed for (de)serialization. See also <see cref="Serialization.Miscellaneous.SerializationProcessData"/></param>
        public RalrovoXmlSerializer(XDocument document, SerializationParameters serializationParameters = null)
            : this(serializationParameters, false)
        {
            m_Document = document;
        }

        /// <summary>
        /// Any external parameters needed for (de)serialization
        /// </summary>
        public SerializationParameters SerializationParameters
        {
            get => m_SerializationParameters;
            set => m_SerializationParameters = value ?? throw new ArgumentNullException(nameof(SerializationParameters));
        }

        /// <summary>
        /// Retrieve external parameters needed for (de)serialization. See also <see cref="SerializationProcessData"/>
        /// </summary>
        /// <param name="key">identification of retrieved parameter</param>
        /// <param name="serParam">returned serialization parameters</param>
        /// <typeparam name="T">Type of retrieved parameter</typeparam>
        /// <returns></returns>
        public bool TryGetSerializationParameter<T>(string key, out T serParam)
        {
            if (m_SerializationParameters != null)
            {
                return m_SerializationParameters.TryGetData(key, out serParam);
            }

            serParam = default(T);
            return false;
        }

        /// <summary>
        /// FindInterfaces passes every interface a type implements. Exact equality with
        /// IRalrovoSerializable matches, as does a type reaching it through a derived interface,
        /// since FindInterfaces lists inherited interfaces too.
        /// </summary>
        private static bool SerializableTypeFilter(Type t, object criteria)
        {
            return t == typeof(IRalrovoSerializable);
        }

        private static bool TryGetAbstractObjectType(Guid typeId, out Type type)
        {
            return m_AbstractObjectIdentifications.TryGetValue(typeId, out type);
        }

        public static void PopulateAbstractObjectIdentificationTable(AppDomain appDomain)
        {
            if (appDomain == null)
            {
                return;
            }

            PopulateAbstractObjectIdentificationTable(appDomain.GetAssemblies());
        }

        /// <summary>
        /// NoInlining keeps GetCallingAssembly returning the real caller's assembly instead of an
        /// inliner's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PopulateAbstractObjectIdentificationTable()
        {
            PopulateAbstractObjectIdentificationTable(Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Scans non-abstract types implementing IRalrovoSerializable and maps each non-empty type
        /// GUID to its type. Assemblies whose names start with Microsoft. or System. are skipped.
        /// On a duplicate GUID the later type wins. Types of an assembly that can't be loaded are
        /// skipped, the others scanned.
        /// </summary>
        public static void PopulateAbstractObjectIdentificationTable(params Assembly[] assemblies)
        {
            // The shared static table is locked while filling. The other writers and readers of
            // the table do not take this lock.
            lock (m_AbstractObjectIdentifications)
            {
                // just for the speed sake
                foreach (Assembly assembly in assemblies.Where(
                    x => !x.FullName.StartsWith("Microsoft.") && !x.FullName.StartsWith("System.")))
                {
                    try
                    {
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            types = ex.Types.Where(x => x != null).ToArray();
                        }

                        foreach (Type t in types)
                        {
                            try
                            {
                                if (t.IsAbstract)
                                {
                                    continue;
                                }

                                Type[] interfaces = t.FindInterfaces(SerializableTypeFilter, null);

                                if (interfaces != null && interfaces.Length > 0)
                                {
                                    Guid guid = SerializationGuidAttribute.GetTypeGuid(t);

                                    if (guid != Guid.Empty)
                                    {
                                        m_AbstractObjectIdentifications[guid] = t;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        [Obsolete("do not use this method. Use PopulateAbstractObjectIdentificationTable or rely on automatic table filling")]
        public bool AddAbstractType(Guid id, Type t)
        {
            try
            {
                m_AbstractObjectIdentifications[id] = t;
                return true;
            }
            catch
            {
                // ignore exceptions
            }

            return false;
        }

        /// <summary>
        /// Registers one type under an explicit id. Types not implementing IRalrovoSerializable
        /// are rejected.
        /// </summary>
        public static void PopulateAbstractObjectIdentificationTable(Guid id, Type t)
        {
            Type[] interfaces = t.FindInterfaces(SerializableTypeFilter, null);

            if (interfaces != null && interfaces.Length > 0)
            {
                m_AbstractObjectIdentifications[id] = t;
            }
            else
            {
                throw new ArgumentException(
                    "table must be populated only with serializable objects");
            }
        }

        #endregion

        #region static factory methods

        /// <summary>
        /// Serialize and object with default values into given XML
        /// </summary>
        /// <param name="ns">Serialization namespace</param>
        /// <param name="key">Serialization key</param>
        /// <param name="obj">Serialized object</param>
        /// <param name="serializationParameters">Any external parameters needed for (de)serialization. See also <see cref="Serialization.Miscellaneous.SerializationProcessData"/></param>
        /// <returns></returns>
        public static string ToXml(string ns, string key, IRalrovoSerializable obj, SerializationParameters serializationParameters)
        {
            // UTF8 is requested, but a StringWriter reports UTF-16, so the declaration in the
            // returned string says utf-16.
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = Encoding.UTF8, CloseOutput = true, Indent = false };

                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                {
                    new RalrovoXmlSerializer(writer, serializationParameters).WriteRoot(ns, key, obj);
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Deserialize the root object from given xml file. Object is initialized with default values.
        /// </summary>
        public static T ReadFromXml<T>(string ns, string key, string serializedObject, SerializationParameters serializationParameters, params object[] ctorParams) where T : IRalrovoSerializable
        {
            using (StringReader sr = new StringReader(serializedObject))
            {
                // The resolver is null so DTDs and external entities in the string are not
                // fetched.
                using (XmlReader reader = new XmlTextReader(sr) { XmlResolver = null })
                {

                    IReader serializer = new RalrovoXmlSerializer(reader, serializationParameters);
                    return serializer.ReadRoot<T>(ns, key, ctorParams);
                }
            }
        }

        #endregion

        #region (de)serialization utils

        private T CreateObject<T>(Type t, string generic, params object[] ctorParams)
        {
            // Without r:generic the expected type is created, else the named one, both with the
            // caller's ctorParams.
            if (generic == null || generic == string.Empty)           // element isn't using any special generic type
            {
                return (T)Activator.CreateInstance(t, ctorParams);
            }

            VerifyGenericType(generic, t);
            return (T)CreateGenericObject(generic, ctorParams);
        }

        private IRalrovoSerializable CreateObject(System.Type t, string generic, params object[] ctorParams)
        {
            if (generic == null || generic == string.Empty)           // element isn't using any special generic type
            {
                return Activator.CreateInstance(t, ctorParams) as IRalrovoSerializable;
            }

            VerifyGenericType(generic, t);
            return CreateGenericObject(generic, ctorParams) as IRalrovoSerializable;
        }

        /// <summary>
        /// An unresolvable type name returns without error. CreateGenericObject then passes a null
        /// type to Activator, which throws. A resolved type must implement IRalrovoSerializable
        /// and either be assignable to the expected type or close its generic definition.
        /// </summary>
        private static void VerifyGenericType(string generic, Type expectedType)
        {
            Type type = System.Type.GetType(generic);

            if (type == null)
            {
                return;
            }

            bool matchesExpected = expectedType.IsAssignableFrom(type)
                || (expectedType.IsGenericTypeDefinition && type.IsGenericType && type.GetGenericTypeDefinition() == expectedType);

            if (!typeof(IRalrovoSerializable).IsAssignableFrom(type) || !matchesExpected)
            {
                throw new ArgumentException($"Type '{generic}' is not a serializable type compatible with {expectedType}");
            }
        }

        private object CreateGenericObject(string generic, params object[] ctorParams)
        {
            return Activator.CreateInstance(System.Type.GetType(generic), ctorParams);
        }

        /// <summary>
        /// Reading counterpart of the write-side conversion. Double, DateTime and TimeSpan use XML
        /// formats. DateTime is read as UTC. Nullable types convert their underlying type.
        /// Everything else uses the type's converter with invariant culture.
        /// </summary>
        private object ConvertValue(Type t, string value)
        {
            if (t == typeof(double))
            {
                return XmlConvert.ToDouble(value);
            }

            if (t == typeof(DateTime))
            {
                return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
            }

            if (t == typeof(TimeSpan))
            {
                return XmlConvert.ToTimeSpan(value);
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return ConvertValue(t.GetGenericArguments()[0], value);
            }

            if (t == typeof(System.Uri))
            {
                // Empty text becomes an empty relative Uri, mirroring the write side, which stores
                // a null Uri as empty.
                if (value == string.Empty || value == null)
                {
                    return new System.Uri(string.Empty, UriKind.Relative);
                }

                return new System.Uri(value, UriKind.RelativeOrAbsolute);
            }

            return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(value);
        }

        #endregion

        #region XML (de)serialization implementation


        #region read operations

        /// <summary>
        /// Read a value from serialized object. Value might be struct or string.
        /// Generally usable for any type, which needs just two values - key and value.
        /// Value is expected in element attribute. Used for primitive types, as string, DateTime, Guid...
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element attr="value"/&gt;
        /// </summary>
        /// <typeparam name="T">Type of value to read</typeparam>
        /// <param name="ns">Value namespace</param>
        /// <param name="keyName">Value key</param>
        /// <param name="defaultValue">Default value for serialization</param>
        /// <returns>Deserialized value</returns>
        public T ReadValueAsAttribute<T>(string ns, string keyName, T defaultValue)
        {
            XName fullName = XNamespace.Get(ns) + keyName;
            // The namespace-qualified attribute is tried first, then the bare name, matching the
            // unqualified form that writing uses when the namespace equals the element's.
            XAttribute attr = m_CurrentElement.Attribute(fullName);

            if (attr == null)
            {
                attr = m_CurrentElement.Attribute(keyName);
            }

            if (attr != null)
            {
                return (T)ConvertValue(typeof(T), attr.Value);
            }

            return defaultValue;
        }

        public T? ReadValueAsAttribute<T>(string ns, string keyName, T? defaultValue) where T : struct
        {
            XName fullName = XNamespace.Get(ns) + keyName;
            XAttribute attr = m_CurrentElement.Attribute(fullName);

            if (attr == null)
            {
                attr = m_CurrentElement.Attribute(keyName);
            }

            if (attr != null)
            {
                return (T)ConvertValue(typeof(T), attr.Value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Read a value from serialized object. Value might be struct or string.
        /// Generally usable for any type, which needs just two values - key and value.
        /// Value is expected in element value. Used for primitive types, as string, DateTime, Guid...
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element&gt;value&lt;/element&gt;
        /// </summary>
        /// <typeparam name="T">Type of value to read</typeparam>
        /// <param name="ns">Value namespace</param>
        /// <param name="keyName">Value key</param>
        /// <param name="defaultValue">Default value for serialization</param>
        /// <returns>Deserialized value</returns>
        public T ReadValueAsElement<T>(string ns, string keyName, T defaultValue)
        {
            XElement elem = m_CurrentElement.Element(XNamespace.Get(ns) + keyName);

            if (elem != null)
            {
                return (T)ConvertValue(typeof(T), elem.Value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Deserialize abstract type. This is used in combination with <see cref="RalrovoXmlSerializer.WriteAbstractObject"/> serialization.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element r:type="UID" r:def="1"&gt;&lt;/element/&gt;
        /// </summary>
        /// <param name="ns">Object namespace</param>
        /// <param name="keyName">Object key</param>
        /// <param name="ctorParams">List of arguments for object constructor as array</param>
        /// <returns>Deserialized object in abstract form</returns>
        /// <exception cref="ArgumentException">Thrown, when type couldn't be resolved by Guid</exception>
        public IRalrovoSerializable ReadAbstractRoot(string ns, string keyName, params object[] ctorParams)
        {
            PrepareReadRoot();

            if (m_Document != null)
            {
                XElement root = m_Document.Root;

                // If the root name does not match, null is returned rather than an exception.
                if (root.Name == XNamespace.Get(ns) + keyName)
                {
                    m_CurrentElement = root;
                    IRalrovoSerializable result = this.CreateAndReadAbstractObject(root, ctorParams);
                    // The id maps are cleared so objects from this document cannot be resolved by
                    // ids in a later read on the same serializer. Placeholders from r:ref elements
                    // whose r:def never appeared are dropped here unread.
                    m_DeserializedObjects.Clear();
                    m_ObjectsToRead.Clear();
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Deserialize the root object. Object <see cref="Activator.CreateInstance(Type, object[])"/> is created by default parameterless constructor.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:keyName xmlns:ns="namespace"&gt;&lt;/ns:keyName&gt;
        /// </summary>
        /// <typeparam name="T">Type of root object to deserialize</typeparam>
        /// <param name="ns">Object namespace</param>
        /// <param name="keyName">Object key</param>
        /// <param name="ctorParams">List of arguments for object constructor as array</param>
        /// <returns>Deserialized object</returns>
        public T ReadRoot<T>(string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            PrepareReadRoot();

            if (m_Document != null)
            {
                XElement root = m_Document.Root;

                if (root.Name == XNamespace.Get(ns) + keyName)
                {
                    m_CurrentElement = root;
                    T result = this.CreateAndReadObject<T>(root, ctorParams);
                    m_DeserializedObjects.Clear();
                    m_ObjectsToRead.Clear();
                    return result;
                }
            }

            return default(T);
        }

        /// <summary>
        /// The document is reloaded from the configured source on every root read. A serializer
        /// built from an XDocument keeps that document. For a stream, CloseInput is false so the
        /// caller keeps ownership of it. Reading a non-seekable stream twice finds it already
        /// consumed.
        /// </summary>
        private void PrepareReadRoot()
        {
            m_DeserializedObjects.Clear();
            m_ObjectsToRead.Clear();

            if (m_FileName != null)
            {
                m_Document = XDocument.Load(m_FileName);
            }
            else if (m_Stream != null)
            {
                XmlReaderSettings settings = new XmlReaderSettings { CloseInput = false };

                using (XmlReader r = XmlReader.Create(m_Stream, settings))
                {
                    m_Document = XDocument.Load(r);
                }
            }
            else if (m_XmlReader != null)
            {
                m_Document = XDocument.Load(m_XmlReader);
            }
        }

        /// <summary>
        /// Creates or resolves the object for one element and reads it. A null element or an r:null
        /// placeholder yields default(T). The objects are created as T itself, or as the r:generic
        /// type when one is present.
        /// </summary>
        private T CreateAndReadObject<T>(XElement element, params object[] ctorParams) where T : IRalrovoSerializable
        {
            if (element != null && element.Name != NullElementName)
            {
                T result;

                XElement oldElement = m_CurrentElement;
                m_CurrentElement = element;

                string def = GetDefReferenceAttribute();
                string @ref = GetRefReferenceAttribute();

                string generic = GetGenericAttribute();

                IRalrovoSerializable existingObject;

                // This branch covers an element with r:def, or with neither r:def nor r:ref,
                // meaning a plain unshared object. Its content is read here. An element carrying
                // only r:ref falls to the branches below.
                if (def != string.Empty || (def == string.Empty && @ref == string.Empty))
                {

                    // An object may already exist under this id because an r:ref pointing at it
                    // was met before its r:def element. That placeholder was created empty and is
                    // now filled in place, so earlier holders of the reference see the loaded
                    // state. With def empty this looks up the empty key, which only r:ref elements
                    // with an empty id would add.
                    if (!m_ObjectsToRead.TryGetValue(def, out existingObject))
                    {
                        result = this.CreateObject<T>(typeof(T), generic, ctorParams);
                    }
                    else
                    {
                        result = (T)existingObject;
                    }

                    // Registration happens before ReadFrom. A cyclic r:ref met while reading this
                    // object's children then resolves to this same instance. Add throws if the
                    // same r:def id appears twice in one document.
                    if (def != string.Empty)
                    {
                        m_DeserializedObjects.Add(def, result);
                    }

                    // ReadFrom runs with m_CurrentElement set to this element, so the object's own
                    // read calls resolve relative to it.
                    result.ReadFrom(this);
                }
                else if (!m_DeserializedObjects.TryGetValue(@ref, out existingObject) && !m_ObjectsToRead.TryGetValue(@ref, out existingObject))
                {
                    result = this.CreateObject<T>(typeof(T), generic, ctorParams);
                    m_ObjectsToRead.Add(@ref, result);
                }
                else
                {
                    // A repeated r:ref returns the same instance, so shared references stay shared
                    // after loading.
                    result = (T)existingObject;
                }

                // The previous element is restored so the caller keeps reading its own children
                // after the nested read.
                m_CurrentElement = oldElement;
                return result;
            }
            return default(T);
        }

        /// <summary>
        /// Reads an element whose concrete type is looked up from its r:type GUID in the static
        /// table. Returns null for a missing element or for an r:null placeholder.
        /// </summary>
        private IRalrovoSerializable CreateAndReadAbstractObject(XElement element, params object[] ctorParams)
        {
            IRalrovoSerializable result = null;

            if (element != null && element.Name != NullElementName)
            {
                XElement oldElement = m_CurrentElement;
                m_CurrentElement = element;

                string def = GetDefReferenceAttribute();
                string @ref = GetRefReferenceAttribute();

                string generic = GetGenericAttribute();

                Guid typeId = GetTypeReferenceAttribute();
                Type t = null;

                if (TryGetAbstractObjectType(typeId, out t))
                {
                    IRalrovoSerializable existingObject;

                    // Same def/ref resolution as CreateAndReadObject, except the concrete type
                    // comes from the r:type GUID rather than from T.
                    if (def != string.Empty || (def == string.Empty && @ref == string.Empty))
                    {
                        if (!m_ObjectsToRead.TryGetValue(def, out existingObject))
                        {
                            result = this.CreateObject(t, generic, ctorParams);
                        }
                        else
                        {
                            result = existingObject;
                        }

                        // The result is null when the created instance does not implement
                        // IRalrovoSerializable, because the cast uses as. Such an element is then
                        // neither registered nor read, and null is returned.
                        if (result != null)
                        {
                            if (def != string.Empty)
                            {
                                m_DeserializedObjects.Add(def, result);
                            }

                            result.ReadFrom(this);
                        }
                    }
                    else if (!m_DeserializedObjects.TryGetValue(@ref, out existingObject) && !m_ObjectsToRead.TryGetValue(@ref, out existingObject))
                    {
                        result = this.CreateObject(t, generic, ctorParams);

                        if (result != null)
                        {
                            m_ObjectsToRead.Add(@ref, result);
                        }
                    }
                    else
                    {
                        result = existingObject;
                    }
                }
                else
                {
                    // The message lists the registered types, not their GUIDs, to help spot which
                    // assembly was never scanned.
                    throw new ArgumentException($"Unknown Serialization type id {typeId}\n\nKnown ids:\n{string.Join(Environment.NewLine, m_AbstractObjectIdentifications.Values.Cast<object>().Select(kvp => $"{kvp}"))}");
                }

                m_CurrentElement = oldElement;
            }

            return result;
        }

        private Guid GetTypeReferenceAttribute()
        {
            XAttribute typeReference = m_CurrentElement.Attribute(TypeReferenceAttributeName);

            if (typeReference != null)
            {
                return (Guid)typeReference;
            }

            return Guid.Empty;
        }

        private string GetDefReferenceAttribute()
        {
            XAttribute defReference = m_CurrentElement.Attribute(DefReferenceAttributeName);

            if (defReference != null)
            {
                return defReference.Value;
            }

            return InvalidRef;
        }

        private string GetRefReferenceAttribute()
        {
            XAttribute refReference = m_CurrentElement.Attribute(RefReferenceAttributeName);

            if (refReference != null)
            {
                return refReference.Value;
            }

            return InvalidRef;
        }

        private string GetGenericAttribute()
        {
            XAttribute generic = m_CurrentElement.Attribute(GenericAttributeName);

            if (generic != null)
            {
                return generic.Value;
            }

            return null;
        }

        [Obsolete]
        private int GetReferenceAttribute(string attrName)
        {
            XAttribute attr = m_CurrentElement.Attribute(XNamespace.Get(ReferencesNamespace) + attrName);

            try
            {
                return (int)attr;
            }
            catch
            {
                // ignore exceptions
            }

            return -1;
        }

        /// <summary>
        /// Deserialize an object as object's <see cref="RalrovoXmlSerializer.m_CurrentElement"/> element
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;keyName&gt;&lt;element&gt;&lt;/element&gt;&lt;/keyName&gt;
        /// </summary>
        /// <typeparam name="T">Type of object to deserialize</typeparam>
        /// <param name="ns">Object namespace</param>
        /// <param name="keyName">Object key</param>
        /// <param name="ctorParams">List of arguments for object constructor as array</param>
        /// <returns>Deserialized object</returns>
        public T ReadObject<T>(string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            XElement element = m_CurrentElement.Element(XNamespace.Get(ns) + keyName);

            return this.CreateAndReadObject<T>(element, ctorParams);
        }

        public IRalrovoSerializable ReadAbstractObject(string ns, string keyName, params object[] ctorParams)
        {
            XElement element = m_CurrentElement.Element(XNamespace.Get(ns) + keyName);

            return this.CreateAndReadAbstractObject(element, ctorParams);
        }

        /// <summary>
        /// Deserialize a list of objects. For each deserialized object is parameterless constructor <see cref="Activator.CreateInstance(Type, object[])"/> called.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:listKeyName xmlns:ns="namespace"&gt;
        ///     &lt;ns:elementKeyName/&gt;
        ///     &lt;ns:elementKeyName/&gt;
        /// &lt;/ns:listKeyName&gt;
        /// </summary>
        /// <typeparam name="T">Type of objects to deserialize</typeparam>
        /// <param name="ns">List namespace</param>
        /// <param name="listKeyName">List key</param>
        /// <param name="elementKeyName">List elements key</param>
        /// <param name="ctorParams">List of arguments for constructor of deserialized objects as array</param>
        /// <returns>List of objects</returns>
        public IList<T> ReadListOfObjects<T>(string ns, string listKeyName, string elementKeyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            XElement listElement = m_CurrentElement.Element(XNamespace.Get(ns) + listKeyName);

            if (listElement != null)
            {
                List<T> result = new List<T>();

                foreach (XElement elem in listElement.Elements(XNamespace.Get(ns) + elementKeyName))
                {
                    result.Add(this.CreateAndReadObject<T>(elem, ctorParams));
                }

                return result;
            }

            return new List<T>();
        }

        public IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, string elementKeyName, params object[] ctorParams)
        {
            XElement listElement = m_CurrentElement.Element(XNamespace.Get(ns) + listKeyName);

            if (listElement != null)
            {
                List<IRalrovoSerializable> result = new List<IRalrovoSerializable>();

                foreach (XElement elem in listElement.Elements(XNamespace.Get(ns) + elementKeyName))
                {
                    IRalrovoSerializable item = this.CreateAndReadAbstractObject(elem, ctorParams);
                    result.Add(item);
                }

                return result;
            }

            return new List<IRalrovoSerializable>();
        }

        /// <summary>
        /// Deserialize a list of values. For each deserialized value <see cref="RalrovoXmlSerializer.ConvertValue"/> is used
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:listKeyName xmlns:ns="namespace"&gt;
        ///     &lt;ns:elementKeyName&gt;value&lt;/ns:elementKeyName&gt;
        ///     &lt;ns:elementKeyName&gt;value&lt;/ns:elementKeyName&gt;
        /// &lt;/ns:listKeyName&gt;
        /// </summary>
        /// <typeparam name="T">Type of value to deserialize</typeparam>
        /// <param name="ns">List namespace</param>
        /// <param name="listKeyName">List key</param>
        /// <param name="elementKeyName">List elements key</param>
        /// <returns>List of values</returns>
        public IList<T> ReadListOfValues<T>(string ns, string listKeyName, string elementKeyName)
        {
            XElement listElement = m_CurrentElement.Element(XNamespace.Get(ns) + listKeyName);

            if (listElement != null)
            {
                List<T> result = new List<T>();

                foreach (XElement elem in listElement.Elements(XNamespace.Get(ns) + elementKeyName))
                {
                    // Text is converted first. Values that also carry attributes are then filled
                    // from the same element via ReadFrom.
                    T value = (T)this.ConvertValue(typeof(T), elem.Value);

                    if (value is ISerializableAsValueWithAttributes value2)
                    {
                        XElement oldElement = m_CurrentElement;
                        m_CurrentElement = elem;
                        value2.SerializingAsValue = true;
                        value2.ReadFrom(this);
                        m_CurrentElement = oldElement;

                        result.Add((T)(object)value2);
                    }
                    else
                    {
                        result.Add(value);
                    }
                }

                return result;
            }

            return new List<T>();
        }


        /// <summary>
        /// Deserialize abstract type. This method resolves namespace &amp; type of element.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:keyName xmlns:ns="namespace"&gt;&lt;element/&gt;&lt;/ns:keyName&gt;
        /// </summary>
        /// <param name="ns">Object namespace</param>
        /// <param name="propertyName">Object element key</param>
        /// <param name="ctorParams">List of arguments for object constructor as array</param>
        /// <returns></returns>
        public IRalrovoSerializable ReadAbstractObjectProperty(string ns, string propertyName, params object[] ctorParams)
        {
            XElement propElement = m_CurrentElement.Element(XNamespace.Get(ns) + propertyName);
            IRalrovoSerializable result = null;

            if (propElement != null)
            {
                // Only the first descendant is used, at any depth, so the property element is
                // expected to hold exactly one child object. An empty property returns null.
                foreach (XElement elem in propElement.Descendants())
                {
                    result = this.CreateAndReadAbstractObject(elem, ctorParams);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Deserialize a list of abstract objects. This method resolves namespace(s) &amp; type(s) of deserialized object(s)
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:listKeyName xmlns:ns="namespace"&gt;&lt;element1/&gt;&lt;element2&gt;&lt;/ns:listKeyName&gt;
        /// </summary>
        /// <param name="ns">Object namespace</param>
        /// <param name="listKeyName">List key</param>
        /// <param name="ctorParams">List of arguments for object constructor as array</param>
        /// <returns></returns>
        public IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, params object[] ctorParams)
        {
            XElement listElement = m_CurrentElement.Element(XNamespace.Get(ns) + listKeyName);

            if (listElement != null)
            {
                List<IRalrovoSerializable> result = new List<IRalrovoSerializable>();

                // All child elements are read regardless of name, because element names come from
                // each object's DefaultName on write.
                foreach (XElement elem in listElement.Elements())
                {
                    IRalrovoSerializable item = this.CreateAndReadAbstractObject(elem, ctorParams);
                    result.Add(item);
                }

                return result;
            }

            return new List<IRalrovoSerializable>();
        }

        /// <summary>
        /// Deserialize a list of objects.
        /// For each deserialized object is parameterless constructor <see cref="Activator.CreateInstance(Type)"/> called.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:listKeyName xmlns:ns="namespace"&gt;&lt;element1/&gt;&lt;element2&gt;&lt;/ns:listKeyName&gt;
        /// </summary>
        /// <typeparam name="T">Type of objects to deserialize</typeparam>
        /// <param name="ns">List namespace</param>
        /// <param name="listKeyName">List key</param>
        /// <param name="ctorParams">List of arguments for constructor of deserialized objects as array</param>
        /// <returns>List of objects</returns>
        public IList<T> ReadListOfObjects<T>(string ns, string listKeyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            XElement listElement = m_CurrentElement.Element(XNamespace.Get(ns) + listKeyName);

            if (listElement != null)
            {
                List<T> result = new List<T>();

                foreach (XElement elem in listElement.Elements())
                {
                    result.Add(this.CreateAndReadObject<T>(elem, ctorParams));
                }

                return result;
            }

            return new List<T>();
        }

        /// <summary>
        /// Deserialize an object.
        /// For each deserialized object is parameterless constructor <see cref="Activator.CreateInstance(Type)"/> called.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;ns:propertyName xmlns:ns="namespace"&gt;&lt;element/&gt;&lt;/ns:propertyName&gt;
        /// </summary>
        /// <typeparam name="T">Type of object to deserialize</typeparam>
        /// <param name="ns">Object namespace</param>
        /// <param name="propertyName">Object key</param>
        /// <param name="ctorParams">List of arguments for constructor of deserialized object as array</param>
        /// <returns>Deserialized object</returns>
        public T ReadObjectProperty<T>(string ns, string propertyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            XElement propElement = m_CurrentElement.Element(XNamespace.Get(ns) + propertyName);
            T result = default(T);

            if (propElement != null)
            {
                // Same single-child rule as ReadAbstractObjectProperty. Since r:null is excluded,
                // a null property reads as default(T).
                foreach (XElement elem in propElement.Descendants())
                {
                    result = this.CreateAndReadObject<T>(elem, ctorParams);
                    break;
                }
            }

            return result;
        }


        [Obsolete("Jeste promyslet, co s tim. Ale hodi se nam to pro nacitani udaju ze AlvoTix driveru a kanalu.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "I don't know yet.")]
        public T CreateReader<T>() where T : class
        {
            if (typeof(T) == typeof(XmlReader))
            {
                return m_CurrentElement.CreateReader() as T;
            }

            return default(T);
        }

        #endregion

        #region write operations
        #region properties
        public bool Indent { get; set; }

        public bool OmitBOM { get; set; }
        #endregion

        private string ConvertValue<T>(T value)
        {
            // A null Uri is written as an empty string. ConvertValue on read turns empty back into
            // an empty relative Uri, not null.
            if (value == null && typeof(T) == typeof(System.Uri))
            {
                return string.Empty;
            }

            // Always encode check text to make sure that it doesn't break/destroy the XML structure
            if (value is string)
            {
                return CheckAndEncodeXmlChars(value as string);
            }

            if (typeof(T).IsPrimitive || value is string || value is Guid || value is decimal || value is DateTime || value is TimeSpan)
            {
                return null;
            }

            return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
        }

        private static string CheckAndEncodeXmlChars(string text)
        {
            try
            {
                XmlConvert.VerifyXmlChars(text);
            }
            catch
            {
                return RemoveInvalidXmlChars(text);
            }

            return text;
        }

        /// <summary>
        /// Removes invalid chars from text according to XML specification
        /// https://en.wikipedia.org/wiki/Valid_characters_in_XML
        /// </summary>
        private static string RemoveInvalidXmlChars(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                StringBuilder strippedString = new StringBuilder();

                for (int i = 0; i < text.Length; i++)
                {
                    if (XmlConvert.IsXmlChar(text[i]))
                        strippedString.Append(text[i]);
                }

                return strippedString.ToString();
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Write value as attribute of serializer's <see cref="RalrovoXmlSerializer.m_CurrentElement"/> element. If value == defaultValue, nothing is serialized.
        /// Value must be primitive type or decimal, Guid, DateTime, string or type with specified TypeConverter.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element attr="val"/&gt;
        /// </summary>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="ns">Value namespace</param>
        /// <param name="keyName">Value key</param>
        /// <param name="value">Value to serialize</param>
        /// <param name="defaultValue">Default value. If parameter value is equal to defaultValue, nothing is serialized</param>
        public void WriteValueAsAttribute<T>(string ns, string keyName, T value, T defaultValue)
        {
            // A value equal to its default is omitted. The matching read must pass the same
            // default to get it back. Null is written only when the default is non-null.
            if ((value == null && defaultValue != null) || (value != null && !value.Equals(defaultValue)))
            {
                this.WriteValueAsAttribute(ns, keyName, value);
            }
        }

        /// <summary>
        /// Write value as attribute of serializer's <see cref="RalrovoXmlSerializer.m_CurrentElement"/> element.
        /// Value must be primitive type or decimal, Guid, DateTime, string or type with specified TypeConverter.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element attr="val"/&gt;
        /// </summary>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="ns">Value namespace</param>
        /// <param name="keyName">Value key</param>
        /// <param name="value">Value</param>
        public void WriteValueAsAttribute<T>(string ns, string keyName, T value)
        {
            CreateNamespacePrefix(ns);
            XName attrName;

            // An attribute in the element's own namespace is written unqualified. The readers try
            // the qualified name first and then the bare name, so both forms load.
            if (ns == m_CurrentElement.Name.NamespaceName)
            {
                attrName = keyName;
            }
            else
            {
                attrName = XNamespace.Get(ns) + keyName;
            }

            // ConvertValue returns null for primitives, Guid, decimal, DateTime and TimeSpan. The
            // raw value is then passed to XAttribute, which formats it in XML form. Strings have
            // invalid characters removed; other types go through their TypeConverter with
            // invariant culture.
            XAttribute attr = new XAttribute(attrName, ConvertValue(value) ?? (object)value);
            m_CurrentElement.Add(attr);
        }

        public void WriteValueAsAttribute<T>(string ns, string keyName, T? value) where T : struct
        {
            if (value.HasValue)
            {
                this.WriteValueAsAttribute(ns, keyName, value.Value);
            }
        }

        /// <summary>
        /// Write value as element of serializer's <see cref="RalrovoXmlSerializer.m_CurrentElement"/> element.
        /// Value must be primitive type or decimal, Guid, DateTime, string or type with specified TypeConverter.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element&gt;val&lt;/element&gt;
        /// </summary>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="ns">Value namespace</param>
        /// <param name="keyName">Value key</param>
        /// <param name="value">Value</param>
        public void WriteValueAsElement<T>(string ns, string keyName, T value)
        {
            CreateNamespacePrefix(ns);
            XElement elem = new XElement(XNamespace.Get(ns) + keyName, ConvertValue(value) ?? (object)value);
            m_CurrentElement.Add(elem);
        }

        /// <summary>
        /// Write value to serializer's <see cref="RalrovoXmlSerializer.m_CurrentElement"/> element. If value == defaultValue, nothing is serialized.
        /// Value must be primitive type or decimal, Guid, DateTime, string or type with specified TypeConverter.
        /// <para/>
        /// Expected XML format:
        /// <para/>
        /// &lt;element&gt;val&lt;/element&gt;
        /// </summary>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="ns">Value namespace</param>
        /// <param name="keyName">Value key</param>
        /// <param name="value">Value</param>
        /// <param name="defaultValue">Default value. If parameter value is equal to defaultValue, nothing is serialized</param>
        public void WriteValueAsElement<T>(string ns, string keyName, T value, T defaultValue)
        {
            // Same default-omission rule as the attribute form. Reads must supply the identical
            // default.
            if ((value == null && defaultValue != null) || (value != null && !value.Equals(defaultValue)))
            {
                this.WriteValueAsElement(ns, keyName, value);
            }
        }

        /// <summary>
        /// Root element of the document being written
        /// </summary>
        private XElement m_Root;

        /// <summary>
        /// Unique namespace series generator
        /// </summary>
        private int m_NameSpaceCounter;

        /// <summary>
        /// List of registered namespaces
        /// </summary>
        private Dictionary<string, bool> m_ExistingNamespaces;

        /// <summary>
        /// Already serialized objects with their reference information
        /// </summary>
        private Dictionary<IRalrovoSerializable, SerializationInfo> m_SerializedObjects;

        /// <summary>
        /// Unique reference id generator
        /// </summary>
        private int m_Uid;

        /// <summary>
        /// Filp a flag in m_ExistingNamespaces, when a namespace is serialized first time
        /// </summary>
        /// <param name="ns">Namespace to register</param>
        private void CreateNamespacePrefix(string ns)
        {
            // Each namespace is declared once on the root with a generated prefix n1, n2 and so
            // on. m_Root must be set, so this works only during WriteRoot. Calling the write
            // methods outside it throws on the null root.
            if (!m_ExistingNamespaces.ContainsKey(ns))
            {
                m_ExistingNamespaces.Add(ns, true);
                m_Root.Add(new XAttribute(XNamespace.Xmlns + "n" + XmlConvert.ToString(m_NameSpaceCounter), ns));
                m_NameSpaceCounter++;
            }
        }

        /// <summary>
        /// Serialize abstract type
        /// </summary>
        /// <param name="ns">Object namespace</param>
        /// <param name="keyName">Object key</param>
        /// <param name="obj">Object to serialize</param>
        public void WriteAbstractRoot(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteRoot(ns, keyName, obj, true);
        }

        /// <summary>
        /// Create a root of document and serialize given object. Root namespace will be created.
        /// This is equivalent to WriteObject method except if is the result one-line serializable
        /// </summary>
        /// <param name="ns">Object namespace.</param>
        /// <param name="keyName">Object key.</param>
        /// <param name="obj">Object to serialize.</param>
        public void WriteRoot(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteRoot(ns, keyName, obj, false);
        }


        private void WriteRoot(string ns, string keyName, IRalrovoSerializable obj, bool saveTypeId)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("serialized object must not be null");
            }

            // Per-document state is reset. Namespace prefixes and reference ids are numbered per
            // document, ids from 1 and prefixes from n1, and the root namespace needs no prefix.
            m_ExistingNamespaces.Clear();
            m_SerializedObjects.Clear();
            m_Uid = 1;
            m_ExistingNamespaces.Add(ns, true);
            m_NameSpaceCounter = 1;
            m_Root = new XElement(XNamespace.Get(ns) + keyName);

            // The references namespace is declared once on the root under the prefix r, so r:def,
            // r:ref, r:type and r:null do not repeat the namespace on every element.
            m_Root.Add(new XAttribute(XNamespace.Xmlns + "r", ReferencesNamespace));

            if (saveTypeId)
            {
                m_Root.Add(new XAttribute(XNamespace.Get(ReferencesNamespace) + "type", obj.TypeId));
            }

            m_CurrentElement = m_Root;
            // The object is written into the in-memory tree before anything touches the output.
            // Lazily added r:def attributes can land on earlier elements, so the output can only
            // be written once the whole tree is complete.
            WriteObjectCoreCore(obj);
            XDocument doc = new XDocument(m_Root);

            if (m_FileName != null)
            {
                using (FileStream fs = File.Create(m_FileName))
                {
                    doc.Save(fs);
                }
            }
            else if (m_Stream != null)
            {
                // CloseOutput is false so the caller's stream stays open. The BOM is controlled by
                // OmitBOM; by default a UTF-8 BOM is written.
                XmlWriterSettings settings = new XmlWriterSettings { CloseOutput = false, Indent = Indent, Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: !OmitBOM) };

                using (XmlWriter writer = XmlWriter.Create(m_Stream, settings))
                {
                    doc.Save(writer);
                }
            }
            else if (m_XmlWriter != null)
            {
                // The encoding of the supplied writer's settings is swapped only for the Save call
                // and restored in finally, even when Save throws. A writer created by
                // XmlWriter.Create normally has read-only settings, and assigning to them can then
                // throw.
                Encoding encoding = m_XmlWriter.Settings?.Encoding;

                if (OmitBOM && m_XmlWriter.Settings != null)
                {
                    m_XmlWriter.Settings.Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
                }

                try
                {
                    doc.Save(m_XmlWriter);
                }
                finally
                {
                    if (OmitBOM && m_XmlWriter.Settings != null)
                    {
                        m_XmlWriter.Settings.Encoding = encoding;
                    }
                }
            }

            // Object and namespace tracking are dropped after saving, so the serializer does not
            // keep references to the saved objects.
            m_ExistingNamespaces.Clear();
            m_SerializedObjects.Clear();
            m_Root = null;
        }

        private void WriteObjectCore(string ns, string keyName, IRalrovoSerializable obj, bool saveTypeId,
            bool getElementKeyFromElement)
        {
            if (obj != null)
            {
                CreateNamespacePrefix(ns);
                XElement oldElement = m_CurrentElement;
                XElement element = new XElement(XNamespace.Get(ns) + ResolveElementName(obj, keyName, getElementKeyFromElement));
                m_CurrentElement.Add(element);
                m_CurrentElement = element;
                WriteObjectCoreCore(obj);

                if (saveTypeId)
                {
                    element.Add(new XAttribute(XNamespace.Get(ReferencesNamespace) + "type", obj.TypeId));
                }

                m_CurrentElement = oldElement;
            }
        }
        /// <summary>
        /// Serialize an object as <see cref="RalrovoXmlSerializer.m_CurrentElement"/> element under element with given key. If obj is null, nothing is serialized.
        /// </summary>
        /// <param name="ns">Object namespace.</param>
        /// <param name="keyName">Object key.</param>
        /// <param name="obj">Object to serialize.</param>
        public void WriteObject(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteObjectCore(ns, keyName, obj, false, false);
        }

        /// <summary>
        /// Serialize abstract type. This method serializes unique object<see cref="Guid"/> attribute in addition to namespaces.
        /// </summary>
        /// <param name="ns">Object namespace.</param>
        /// <param name="keyName">Objeft key.</param>
        /// <param name="obj">Object to serialize.</param>
        public void WriteAbstractObject(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteObjectCore(ns, keyName, obj, true, false);
        }

        /// <summary>
        /// Core of reference tracking: the first time a reference object is seen it is recorded
        /// with the element it was written into. On a repeat it is not written again. Instead the
        /// first element gets an r:def id, assigned lazily, and the current element gets an r:ref
        /// to it. Boxed value types are never tracked, so every occurrence is written in full.
        /// </summary>
        private void WriteObjectCoreCore(IRalrovoSerializable obj)
        {
            SerializationInfo di;
            bool isValueType = obj is System.ValueType;

            if (!isValueType && m_SerializedObjects.TryGetValue(obj, out di))
            {
                // Uid 0 means no id has been handed out yet. An id is allocated only when a second
                // reference appears, so objects referenced once carry no r:def at all.
                if (di.Uid == 0)
                {
                    // The r:def is added to the element of the first occurrence, which has already
                    // been written. That is why shared objects show r:def on their first element
                    // only after a later r:ref exists. Example: the object is first written at
                    // element A, then met again at B. A gets r:def="1", B gets r:ref="1", and the
                    // next shared object gets 2.
                    XAttribute @defAttr = new XAttribute(DefReferenceAttributeName, m_Uid);
                    di.Uid = m_Uid;
                    di.WriteElement.Add(@defAttr);
                    m_Uid++;
                }

                XAttribute @refAttr = new XAttribute(RefReferenceAttributeName, di.Uid);
                m_CurrentElement.Add(@refAttr);
                // Returning here skips WriteTo, so a repeated object contributes only the r:ref
                // attribute to its element.
                return;
            }

            // The object is registered before WriteTo runs. A cycle back to this object from
            // inside its own WriteTo is then found as a repeat and written as r:ref instead of
            // recursing forever.
            if (!isValueType)
            {
                SerializationInfo sdi = new SerializationInfo(m_CurrentElement);
                Type t = obj.GetType();

                // The r:generic attribute is written only when generics are allowed. Every public
                // constructor passes false, so the shown constructors never emit it.
                if (t.IsGenericType && m_GenericsAllowed)
                {
                    XAttribute generic = new XAttribute(GenericAttributeName, CreateGenericAttributeValue(t));
                    sdi.WriteElement.Add(generic);
                }

                m_SerializedObjects.Add(obj, sdi);
            }

            obj.WriteTo(this);
        }

        private string CreateGenericAttributeValue(Type t)
        {
            string result = t.AssemblyQualifiedName + " ";

            foreach (string rem in new List<string> { ", Version", ", Culture", ", PublicKeyToken" })
            {
                int start = 0;
                while ((start = result.IndexOf(rem)) > -1)
                {
                    // The search starts at start + 3 to skip the comma and space in front of the
                    // part name, so the comma that opens the part is not taken as its end.
                    int end = result.IndexOfAny(new[] { ',', ']', ' ' }, start + 3);
                    result = result.Remove(start, end - start);
                }
            }

            return result;
        }

        private void WriteListOfObjectsCore<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs, bool saveTypeId,
            bool getElementKeyFromElement) where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore(ns, listKeyName, ns, elementKeyName, objs, saveTypeId, getElementKeyFromElement);
        }

        private void WriteListOfObjectsCore<T>(string listNs, string listKeyName, string elementNs, string elementKeyName, IEnumerable<T> objs, bool saveTypeId,
            bool getElementKeyFromElement) where T : IRalrovoSerializable
        {
            // Unlike WriteObject, a null list is an error rather than being skipped.
            if (objs == null)
            {
                throw new ArgumentNullException("serialized list must not be null");
            }

            CreateNamespacePrefix(listNs);
            XElement oldElement = m_CurrentElement;
            XElement listElement = new XElement(XNamespace.Get(listNs) + listKeyName);
            m_CurrentElement.Add(listElement);

            foreach (IRalrovoSerializable obj in objs)
            {
                if (obj != null)
                {
                    XElement elem = new XElement(XNamespace.Get(elementNs) + ResolveElementName(obj, elementKeyName, getElementKeyFromElement));
                    listElement.Add(elem);
                    m_CurrentElement = elem;
                    // The type id attribute is added after WriteTo, so it follows the object's own
                    // attributes. Order does not matter to the readers.
                    WriteObjectCoreCore(obj);

                    if (saveTypeId)
                    {
                        elem.Add(new XAttribute(XNamespace.Get(ReferencesNamespace) + "type", obj.TypeId));
                    }
                }
                else
                {
                    // Null items are kept as r:null elements so list positions survive. The
                    // readers turn them back into default(T) or null.
                    listElement.Add(new XElement(NullElementName));
                }
            }

            m_CurrentElement = oldElement;
        }

        /// <summary>
        /// Serialize a list of objects, which will be serialized by their serialization methods <see cref="IRalrovoSerializable.WriteTo"/>
        /// </summary>
        /// <para> </para>
        /// <typeparam name="T">Type of objects to serialize.</typeparam>
        /// <param name="ns">List namespace.</param>
        /// <param name="listKeyName">List key.</param>
        /// <param name="elementKeyName">List elements key.</param>
        /// <param name="objs">List to serialize.</param>
        public void WriteListOfObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore(ns, listKeyName, elementKeyName, objs, false, false);
        }

        /// <summary>
        /// Serialize an list of abstract objects. This method serializes unique object<see cref="Guid"/> attribute in addition to namespaces.
        /// List elements will be serializer by their serialization methods <see cref="IRalrovoSerializable.WriteTo"/>.
        ///  <para> </para>
        /// </summary>
        /// <typeparam name="T">Type of objects to serialize.</typeparam>
        /// <param name="ns">List namespace.</param>
        /// <param name="listKeyName">List key.</param>
        /// <param name="elementKeyName">List elements key.</param>
        /// <param name="objs">List to serialize.</param>
        public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore(ns, listKeyName, elementKeyName, objs, true, false);
        }

        /// <summary>
        /// Serialize a list of values, which will be converted by <see cref="RalrovoXmlSerializer.ConvertValue"/> method.
        ///  <para> </para>
        /// </summary>
        /// <typeparam name="T">Type of values to serialize.</typeparam>
        /// <param name="ns">List namespace.</param>
        /// <param name="listKeyName">List key.</param>
        /// <param name="elementKeyName">List elements key.</param>
        /// <param name="vals">List to serialize.</param>
        public void WriteListOfValues<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> vals)
        {
            if (vals == null)
            {
                throw new ArgumentNullException("serialized list must not be null");
            }

            CreateNamespacePrefix(ns);
            XElement oldElement = m_CurrentElement;
            XElement listElement = new XElement(XNamespace.Get(ns) + listKeyName);
            m_CurrentElement.Add(listElement);

            foreach (T val in vals)
            {
                // For primitives ConvertValue returns null and the raw value is used. Null items
                // are skipped entirely, unlike object lists, so positions are not kept.
                object convVal = (object)ConvertValue(val) ?? val;

                if (val != null && convVal != null)
                {
                    XElement elem = new XElement(XNamespace.Get(ns) + elementKeyName, convVal);
                    listElement.Add(elem);
                    m_CurrentElement = elem;

                    // Such values write their value as element text and then add extra attributes
                    // through WriteTo on the same element. Reading mirrors this in
                    // ReadListOfValues.
                    if (val is ISerializableAsValueWithAttributes value)
                    {
                        value.SerializingAsValue = true;
                        value.WriteTo(this);
                    }
                }
            }

            m_CurrentElement = oldElement;
        }

        /// <summary>
        /// Resolve the name of object to serialize. This method expect, that serialized obj either has attribute <see cref="SerializationNameAttribute"/> or another object is serializing it.
        /// </summary>
        /// <param name="obj">Object to serialize.</param>
        /// <param name="elementName">Element name to serialize.</param>
        /// <param name="getElementKeyFromElement">If true, expects that object has true serialization type, otherwise elementName is used.</param>
        /// <returns>Serialization type name or element name.</returns>
        public static string ResolveElementName(IRalrovoSerializable obj, string elementName, bool getElementKeyFromElement)
        {
            // With getElementKeyFromElement the element takes the object's DefaultName, falling
            // back to "object". The given elementName is ignored then.
            if (getElementKeyFromElement)
            {
                return (obj.DefaultName != null ? obj.DefaultName : "object");
            }

            return elementName;
        }

        private IEnumerable<T> GetSingleObjectEnumerator<T>(T obj)
        {
            yield return obj;
        }

        /// <summary>
        /// Serialize an element representing given object.
        /// If obj is null, nothing is serialized.
        /// <para> </para>
        /// </summary>
        /// <param name="ns">Object namespace.</param>
        /// <param name="propertyKeyName">Object key.</param>
        /// <param name="obj">Object to serialize.</param>
        public void WriteAbstractObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
        {
            // A single property is written as a one-element list with the element named by the
            // object's DefaultName. A null object still produces the property element containing
            // an r:null child.
            this.WriteListOfObjectsCore(ns, propertyKeyName, null, GetSingleObjectEnumerator(obj), true, true);
        }

        /// <summary>
        /// Serialize an element representing given object.
        /// <para/>
        /// If obj is null, nothing is serialized.
        /// </summary>
        /// <param name="propertyNs">Property namespace.</param>
        /// <param name="propertyKeyName">Property key.</param>
        /// <param name="keyNs">Keyded element namespace.</param>
        /// <param name="keyName">Keyed element name.</param>
        /// <param name="obj">Object to serialize.</param>
        public void WriteAbstractObjectProperty(string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj)
        {
            this.WriteListOfObjectsCore(propertyNs, propertyKeyName, keyNs, keyName, GetSingleObjectEnumerator(obj), true, false);
        }

        /// <summary>
        /// Serialize an list of abstract objects. This method serializes unique object<see cref="Guid"/> attribute in addition to namespaces.
        /// List elements names are resolved by <see cref="RalrovoXmlSerializer.ResolveElementName"/> method. List elements will be serializer by their serialization methods <see cref="IRalrovoSerializable.WriteTo"/>.
        /// <para> </para>
        /// </summary>
        /// <typeparam name="T">Type of objects to serialize.</typeparam>
        /// <param name="ns">List namespace.</param>
        /// <param name="listKeyName">List key.</param>
        /// <param name="objs">List to serialize.</param>
        public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore(ns, listKeyName, null, objs, true, true);
        }

        /// <summary>
        /// Serialize a list of objects, which will be serialized by their serialization methods <see cref="IRalrovoSerializable.WriteTo"/>.
        /// List elements names are resolved by <see cref="RalrovoXmlSerializer.ResolveElementName"/> method.
        ///  <para> </para>
        /// </summary>
        /// <typeparam name="T">Type of objects to serialize.</typeparam>
        /// <param name="ns">List namespace.</param>
        /// <param name="listKeyName">List key.</param>
        /// <param name="objs">List to serialize.</param>
        public void WriteListOfObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore(ns, listKeyName, null, objs, false, true);
        }

        /// <summary>
        ///  Serialize an element representing given object.
        /// If obj is null, nothing is serialized.
        /// <para> </para>
        /// </summary>
        /// <param name="ns">Object namespace.</param>
        /// <param name="propertyKeyName">Object key.</param>
        /// <param name="obj">Object to serialize.</param>
        public void WriteObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
        {
            this.WriteListOfObjectsCore(ns, propertyKeyName, null, GetSingleObjectEnumerator(obj), false, true);
        }

        [Obsolete("Jeste promyslet, co s tim. Ale hodi se nam to pro ukladani udaju ze AlvoTix driveru a kanalu.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "I don't know yet.")]
        public T CreateWriter<T>() where T : class
        {
            if (typeof(T) == typeof(XmlWriter))
            {
                return m_CurrentElement.CreateWriter() as T;
            }

            return default(T);
        }

        public void WriteComment(string comment)
        {
            XComment xComment = new XComment(comment);
            // Comments are dropped when there is no current element, such as before the first
            // WriteRoot.
            m_CurrentElement?.Add(xComment);
        }

        #endregion

        #endregion
    }
}
