using RALROVO.Core.Persistence.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Reflection;

namespace RALROVO.Core.Persistence.Json
{
    /// <summary>
    /// Třída zapouzdřující serializaci a deserializaci objektů formátu <cref="IRalrovoSerializable"/>.
    /// </summary>
    /// <seealso cref="IReader"/>
    /// <seealso cref="IWriter"/>
    public partial class RalrovoJsonSerializer : IWriter // the reading half (IReader) did not come; every caller writes
    {
        #region Constants
        internal const string AttrPropertyName = "@";
        internal const string ReferencesNamespacePrefix = "r";
        internal const string ReferencesNamespace = "http://dev.jalmedor.eu/serialization/references";
        #endregion
        private Stream m_Stream;
        /// <summary>
        /// <cref="SerializationParameters"/> objekt, který uchovává serializační parametry ve formě slovníku. 
        /// POZOR: Tato vlastnost nesmí být nikdy nulová, tzn. musím mít stále pravdivé tvrzení, že <code> (SerializationParameters != null) </code>.
        /// </summary> 
        SerializationParameters m_SerializationParameters;
        private bool m_GenericsAllowed;

        /// <summary>
        /// Aktuální JSON objekt (<cref="JObject"/>), do kterého se zapisuje.
        /// </summary>
        JObject m_CurrentElement;

        //--------------
        // Deserializace
        //--------------

        private static Dictionary<Guid, Type> m_AbstractObjectIdentifications = new Dictionary<Guid, Type>();

        /// <summary>
        /// Slovník deserializovaných objektů (<cref="IRalrovoSerializable"/>), 
        /// které lze jednoznačně identifikovat pomocí identifikátoru serializovaného objektu.
        /// </summary>
        Dictionary<string, IRalrovoSerializable> m_DeserializedObjects;

        /// <summary>
        /// Slovník objektů (<cref="IRalrovoSerializable"/>), které se mají načíst.
        /// </summary>
        Dictionary<string, IRalrovoSerializable> m_ObjectsToRead;

        #region Deserializační konstanty

        /// <summary>
        /// Atribut značící serializované objekty, které nemohou být takto identifikovat.
        /// </summary>
        internal const string InvalidRef = "";// Invalid reference

        // Jména atributů tohoto namespace
        internal static string TypeReferenceAttributeName;
        internal static string DefReferenceAttributeName;
        internal static string RefReferenceAttributeName;
        internal static string GenericAttributeName;

        // Hodnoty jejich elementů

        internal static string NullElementName;
        #endregion

        //--------
        // Položky
        //--------

        JObject m_ObjectNamespaces;

        /// <summary>
        /// Mapování URI namespace na jeho prefix. 
        /// </summary>
        /// <remarks>
        /// Při serializaci
        /// </remarks>
        Dictionary<string, string> m_NamespaceMapping;

        //------------
        // Proměnné
        //------------

        /// <summary>
        /// Slovník serializovaných objektů (<cref="IRalrovoSerializable"/>).
        /// </summary>
        Dictionary<IRalrovoSerializable, SerializationInfo> m_SerializedObjects;

        /// <summary>
        /// Aktuální identifikační číslo serializovaného objektu.
        /// </summary>
        private int m_Uid;

        /// <summary>
        /// Statický konstruktor.
        /// </summary>
        static RalrovoJsonSerializer()
        {
            TypeReferenceAttributeName = "r:type";
            DefReferenceAttributeName = "r:def";
            RefReferenceAttributeName = "r:ref";
            GenericAttributeName = "r:generic";
            NullElementName = "r:null";
            // Runs once per process, so assemblies loaded afterwards are only registered if one of
            // the public Populate overloads is called again.
            PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
        }

        /// <summary>
        /// Konstruktor třídy
        /// </summary>
        /// <param name="serializationParameters"></param>
        /// <param name="genericsAllowed"></param>
        private RalrovoJsonSerializer(SerializationParameters serializationParameters, bool genericsAllowed)
        {
            m_GenericsAllowed = genericsAllowed;
            m_SerializedObjects = new Dictionary<IRalrovoSerializable, SerializationInfo>();
            m_NamespaceMapping = new Dictionary<string, string>();
            m_DeserializedObjects = new Dictionary<string, IRalrovoSerializable>();
            m_ObjectsToRead = new Dictionary<string, IRalrovoSerializable>();
            m_SerializationParameters = serializationParameters ?? new SerializationParameters();
        }

        /// <summary>
        /// Konstruktor třídy, který nastaví stream pro zápis.
        /// </summary>
        /// <param name="str">Stream, do kterého se zapisuje.</param>
        /// <param name="serializationParameters">Parametry pro serializaci.</param>
        public RalrovoJsonSerializer(Stream str, SerializationParameters serializationParameters = null)
            : this(serializationParameters, false)
        {
            m_Stream = str;
        }

        /// <summary>
        /// Parametry pro serializaci. Pokud vlastnost není nastavena, tak se pro volání metod nastaví na defaultní.
        /// <see cref="SerializationParameters"/>.
        /// </summary>
        public SerializationParameters SerializationParameters
        {
            get
            {
                return m_SerializationParameters;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(SerializationParameters));
                }
                m_SerializationParameters = value;
            }
        }



        public bool TryGetSerializationParameter<T>(string key, out T serParam)
        {
            // The field is kept non-null by the constructor and setter, so this branch is normally
            // always taken.
            if (m_SerializationParameters != null)
            {
                return m_SerializationParameters.TryGetData(key, out serParam);
            }
            serParam = default;
            return false;
        }




        // Filtrování pro získání pouze uložených serializovatelných objektů pro vestavěnou reflexi.
        private static bool SerializableTypeFilter(Type t, object criteria)
        {
            // FindInterfaces passes every interface the type implements, directly or inherited, so
            // this matches classes that reach IRalrovoSerializable through a derived interface
            // too.
            return t == typeof(IRalrovoSerializable);
        }

        /// <summary>
        /// Procedura naplnění přetypovací tabulky typů serializovaných objektů.
        /// </summary>
        public static void PopulateAbstractObjectIdentificationTable(AppDomain appDomain)
        {
            if (appDomain == null)
            {
                return;
            }
            PopulateAbstractObjectIdentificationTable(appDomain.GetAssemblies());
        }

        /// <summary>
        /// Procedura naplnění přetypovací tabulky typů serializovaných objektů všemi objekty ve volajícím assembly.
        /// </summary>
        public static void PopulateAbstractObjectIdentificationTable()
        {
            // GetCallingAssembly resolves to whoever calls this overload, so it must stay a direct
            // call and not be wrapped in a helper inside this assembly.
            PopulateAbstractObjectIdentificationTable(Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Procedura naplnění přetypovací tabulky typů serializovaných objektů v assembly přebíraných v parametru.
        /// </summary>
        /// <param name="assemblies"> parameterArray sestavení, ve kterých se vyhledávají serializovatelné objekty.</param>
        public static void PopulateAbstractObjectIdentificationTable(params Assembly[] assemblies)
        {
            // Zámek chrání tabulku při souběžném plnění.
            lock (m_AbstractObjectIdentifications)
            {
                foreach (Assembly asm in assemblies.Where(x => (!x.FullName.StartsWith("Microsoft.") && !x.FullName.StartsWith("System."))))
                {
                    // GetTypes throws ReflectionTypeLoadException if any type of the assembly
                    // cannot be loaded; the types that did load are used then.
                    Type[] types;
                    try
                    {
                        types = asm.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types.Where(x => x != null).ToArray();
                    }
                    foreach (Type t in types)
                    {

                        if (!t.IsAbstract) // Abstract nás nezajímají. 
                        {
                            // filtrování pouze na serializovatelné objekty; zjišťuje se, jestli je 
                            // v daném typu implementované rozhraní IRalrovoSerializable.
                            Type[] ti = t.FindInterfaces(SerializableTypeFilter, null);

                            if ((ti != null) && ti.Length > 0)// pokud typ implementuje IRalrovoSerializable
                            {
                                Guid id = SerializationGuidAttribute.GetTypeGuid(t);
                                if (id != Guid.Empty)
                                {
                                    // A later type with the same guid overwrites an earlier one,
                                    // so the last assembly scanned wins; types with an empty guid
                                    // are never registered.
                                    m_AbstractObjectIdentifications[id] = t;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Procedura k ručnímu populování konkrétním typem.
        /// </summary>
        /// <param name="id">Identifikační <cref="Guid"/> objektu.</param>
        /// <param name="t">Typ předaného objektu, který je naplňován do tabulky.</param>
        public static void PopulateAbstractObjectIdentificationTable(Guid id, Type t)
        {
            // Necháme žádaný objekt naplnit do tabulky pouze tehdy, pokud se prokáže, že je to serializovatelný objekt.
            // V reflexi to provedeme obdobně jako v PopulateAbstractObjectIdentificationTable(params Assembly[] assemblies)
            Type[] ti = t.FindInterfaces(SerializableTypeFilter, null);

            if ((ti != null) && ti.Length > 0)
            {
                // Unlike the assembly scan this is not inside the lock and overwrites any existing
                // entry for the same id.
                m_AbstractObjectIdentifications[id] = t;
            }
            else
            {
                throw new ArgumentException("table must be populated only with serializable objects");
            }
        }

        /// <summary>
        /// Zapouzdřuje vytvoření nového objektu.
        /// </summary>
        /// <typeparam name="T">Typ objektu pro reflexi.</typeparam>
        /// <param name="t">Typ objektu pro reflexi.</param>
        /// <param name="generic">Generic.</param>
        /// <param name="ctorParams">Parameter array.</param>
        /// <returns></returns>
        private T CreateObject<T>(Type t, string generic, params object[] ctorParams)
        {
            // An empty or missing generic name means the plain type is used; otherwise the type
            // comes from the name string and t is ignored.
            if (generic == null || generic == string.Empty)
            {
                return (T)Activator.CreateInstance(t, ctorParams);
            }
            return (T)CreateGenericObject(generic, ctorParams);
        }

        private IRalrovoSerializable CreateObject(Type t, string generic, params object[] ctorParams)
        {
            if (generic == null || generic == string.Empty)
            {
                return Activator.CreateInstance(t, ctorParams) as IRalrovoSerializable;
            }
            return CreateGenericObject(generic, ctorParams) as IRalrovoSerializable;
        }

        private object CreateGenericObject(string generic, params object[] ctorParams)
        {
            // Type.GetType returns null for a name it cannot resolve, so CreateInstance then
            // throws.
            return Activator.CreateInstance(Type.GetType(generic), ctorParams);
        }

        /// <summary>
        /// Metoda pro převod hodnot ze String typu xml do typu C#.
        /// </summary>
        /// <param name="t">Cílový typ <cref="Type"/>.</param>
        /// <param name="value">Hodnota jako <cref="String"/>.</param> 
        /// <returns>Hodnota konvertována na typ t</returns>
        private object ConvertValue(Type t, string value)
        {
            if (t == typeof(Double))
            {
                return XmlConvert.ToDouble(value);
            }

            if (t == typeof(DateTime))
            {
                // Times are read as UTC whatever offset the text carries.
                return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
            }

            if (t == typeof(TimeSpan))
            {
                return XmlConvert.ToTimeSpan(value);
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // For Nullable<T> the inner type is converted; an empty value is not treated as
                // null here.
                return ConvertValue(t.GetGenericArguments()[0], value);
            }
            // Invariant culture keeps the reading independent of the machine's regional settings.
            return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(value);
        }

        /// <summary>
        /// Vlastnost nastavující, zda se při zápisu do streamu vynechá počáteční BOM.
        /// </summary>
        public bool OmitBOM
        {
            get;
            set;
        }

        #region Serializace

        /// <summary>
        /// Zaregistruje namespace (pokud ještě není) a vrátí jméno s prefixem namespace.
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="localName">Lokální jméno</param>
        /// <returns>Jméno ve tvaru "prefix:localName".</returns>
        private string EnsureNamespaceAndGetFqName(string ns, string localName)
        {
            if (!m_NamespaceMapping.TryGetValue(ns, out string nsPrefix))
            {
                // Prefix comes from the current mapping count, e.g. with "r" and one user
                // namespace registered the next one becomes "n2"; prefixes stay unique only
                // because entries are never removed mid-document.
                nsPrefix = string.Format(CultureInfo.InvariantCulture, "n{0}", m_NamespaceMapping.Count);

                // Requires m_ObjectNamespaces set by WriteRoot; calling a write method outside a
                // WriteRoot call fails here.
                m_ObjectNamespaces.Add(new JProperty(nsPrefix, ns));
                m_NamespaceMapping.Add(ns, nsPrefix);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", nsPrefix, localName);
        }

        private void EnsureAttribute(JObject obj, string attrFqName, int i)
        {
            EnsureAttribute(obj, attrFqName, i.ToString(CultureInfo.InvariantCulture));
        }

        private void EnsureAttribute(JObject obj, string attrFqName, Guid guid)
        {
            EnsureAttribute(obj, attrFqName, XmlConvert.ToString(guid));
        }

        private void EnsureAttribute(JObject obj, string attrFqName, object value)
        {
            // All attributes of an element are collected under a single "@" property, mirroring
            // XML attributes.
            var nsnAttr = obj.Property("@");
            if (nsnAttr == null)
            {
                nsnAttr = new JProperty("@", new JObject());
                obj.Add(nsnAttr);
            }

            ((JObject)nsnAttr.Value).Add(new JProperty(attrFqName, value));
        }

        /// <summary>
        /// Metoda pro převod hodnot datového typu z C# do String hodnot.
        /// Pro primitivní typy, string, Guid, decimal, DateTime a TimeSpan vrací null.
        /// </summary>
        /// <param name="value">Převáděná hodnota</param>
        /// <typeparam name="T">jakýkoliv element</typeparam> 
        private  string ConvertValue<T>(T value)
        {
            object dyn = value;

            // Returning null tells callers to store the raw value, so JSON keeps native numbers,
            // strings and dates; everything else becomes an invariant-culture string via its
            // TypeConverter.
            if (typeof(T).IsPrimitive
                || dyn is string
                || dyn is Guid
                || dyn is decimal
                || dyn is DateTime
                || dyn is TimeSpan
                )
                return null;

            return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(dyn);
        }

        #region Metody pro serializaci

        /// <summary>
        /// Metoda pro zápis defaultních hodnot.  
        /// </summary>
        /// <typeparam name="T">Jakýkoliv element</typeparam>
        /// <param name="ns">Namespace pro zápis</param>
        /// <param name="keyName">Klíčované jméno attributu</param>
        /// <param name="value">Hodnota</param>
        /// <param name="defaultValue">Pokud <param name="value"/>== <param name="defaultValue"></param>, nic se nezapisuje.</param>
        public void WriteValueAsAttribute<T>(string ns, string keyName, T value, T defaultValue)
        {
            if (!Equals(value, defaultValue))
            {
                WriteValueAsAttribute(ns, keyName, value);
            }
        }

        /// <summary>
        /// Metoda pro zápis hodnot attributu.
        /// </summary>
        /// <typeparam name="T">Jakýkoliv element</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Klíčované jméno attributu</param>
        /// <param name="value">Serializovaná hodnota</param>
        public void WriteValueAsAttribute<T>(string ns, string keyName, T value)
        {
            EnsureAttribute(m_CurrentElement, EnsureNamespaceAndGetFqName(ns, keyName), ConvertValue(value) ?? (object)value);
        }

        /// <summary>
        /// Metoda pro zápis hodnot attributu.
        /// Zpětná kompatibilita.
        /// </summary>
        /// <typeparam name="T">Jakýkoliv element</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Klíčované jméno attributu</param>
        /// <param name="value">Serializovaná hodnota. Pokud je null, nic se nezapisuje.</param>
        public void WriteValueAsAttribute<T>(string ns, string keyName, T? value) where T : struct
        {
            // Null nullable writes nothing, so on reading an absent attribute means null.
            if (value != null)
            {
                WriteValueAsAttribute(ns, keyName, value.Value);
            }
        }

        /// <summary>
        /// Metoda pro zápis hodnot elementu.
        /// Zpětná kompatibilita.
        /// </summary>
        /// <typeparam name="T">Jakýkoliv element</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Klíčované jméno attributu</param>
        /// <param name="value">Serializovaná hodnota</param>
        public void WriteValueAsElement<T>(string ns, string keyName, T value)
        {
            var prop = new JProperty(EnsureNamespaceAndGetFqName(ns, keyName), ConvertValue(value) ?? (object)value);
            m_CurrentElement.Add(prop);
        }

        /// <summary>
        /// Metoda pro zápis defaultních hodnot elementu. 
        /// </summary>
        /// <typeparam name="T">Jakýkoliv element.</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Klíčované jméno attributu.</param>
        /// <param name="value">Serializovaná hodnota.</param>
        /// <param name="defaultValue">Pokud <param name="value"/>== <param name="defaultValue"></param>, nic se nezapisuje.</param>
        public void WriteValueAsElement<T>(string ns, string keyName, T value, T defaultValue)
        {
            if (!Equals(value, defaultValue))
            {
                WriteValueAsElement<T>(ns, keyName, value);
            }
        }


        /// <summary>
        /// Metoda pro serializaci rootu jako obecný objekt pro serializaci do abstraktního elementu. 
        /// Zpětná kompatibilita.
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Klíčované jméno attributu</param>
        /// <param name="obj">Serializovaný Objekt.</param>
        public void WriteAbstractRoot(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteRoot(ns, keyName, obj, true);
        }

        /// <summary>
        /// Metoda pro serializaci rootu.
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Název klíče.</param>
        /// <param name="obj">Object k serializaci.</param>
        public void WriteRoot(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteRoot(ns, keyName, obj, false);
        }

        /// <summary>
        /// Metoda pro serializaci rootu.
        /// </summary>
        /// <param name="ns">Namespace.</param>
        /// <param name="keyName">Klíčované Jméno.</param>
        /// <param name="obj">Serializovaný Object.</param>
        /// <param name="saveTypeId">Zda se ukládá type Id.</param>
        private void WriteRoot(string ns, string keyName, IRalrovoSerializable obj, bool saveTypeId)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("serialized object must not be null");
            }

            // State from any previous root is discarded, so references never cross roots and each
            // document is self-contained.
            m_NamespaceMapping.Clear();
            m_SerializedObjects.Clear();
            m_Uid = 1;
            m_ObjectNamespaces = new JObject();
            // The references namespace is seeded as "r" before any other, so the fixed "r:type",
            // "r:def", "r:ref", "r:generic" and "r:null" names always resolve; user namespaces
            // then start at "n1", because the count already includes "r".
            m_NamespaceMapping.Add(ReferencesNamespace, ReferencesNamespacePrefix);
            m_ObjectNamespaces.Add(new JProperty(ReferencesNamespacePrefix, ReferencesNamespace));

            

            var root = new JObject();
            var element = new JObject();
            var doc = new JObject();
             

            var prop = new JProperty(EnsureNamespaceAndGetFqName(ns, keyName), element);
            doc.Add(prop);

            root.Add(new JProperty("ns", m_ObjectNamespaces));
            root.Add(new JProperty("doc", doc));

            m_CurrentElement = element;
            // Type id is added after the content so it merges into the same "@" object that
            // WriteTo may have already created.
            WriteObjectCoreCore(obj);

            if (saveTypeId)
            {
                EnsureAttribute(element, TypeReferenceAttributeName, obj.TypeId);
            }
             
            if (m_Stream != null)
            {
                var enc = OmitBOM ? new UTF8Encoding(false) : Encoding.UTF8;
                // leaveOpen is true so the caller keeps ownership of the stream; with a null
                // stream the tree is built but nothing is written.
                using (var writer = new StreamWriter(m_Stream, enc, 16 * 1024, true))
                using (var jsonWriter = new JsonTextWriter(writer))
                {
                    jsonWriter.Formatting = global::Newtonsoft.Json.Formatting.Indented;
                    root.WriteTo(jsonWriter);
                }
            }

            m_NamespaceMapping.Clear();
            m_SerializedObjects.Clear();
            m_ObjectNamespaces = null;
        }

        /// <summary>
        /// Zapíše objekt jako vnořený element aktuálního elementu.
        /// </summary>
        /// <param name="ns">Namespace.</param>
        /// <param name="keyName">Klíčové Jméno</param>
        /// <param name="obj">Serializovaný <see cref="IRalrovoSerializable"/></param>
        /// <param name="saveTypeId">Podmínka pro uložení Id</param>
        /// <param name="getElementKeyFromElement">Zda se jméno elementu bere z objektu</param>
        private void WriteObjectCore(string ns, string keyName, IRalrovoSerializable obj, bool saveTypeId, bool getElementKeyFromElement)
        {
            if (obj != null)
            {
                var oldElement = m_CurrentElement;

                var element = new JObject();
                var prop = new JProperty(EnsureNamespaceAndGetFqName(ns, ResolveElementName(obj, keyName, getElementKeyFromElement)), element);
                // Added before the content is written, keeping child order in the JSON the same as
                // write order.
                m_CurrentElement.Add(prop);

                m_CurrentElement = element;
                WriteObjectCoreCore(obj);

                if (saveTypeId)
                {
                    EnsureAttribute(element, TypeReferenceAttributeName, obj.TypeId);
                }

                // Restoring the previous element lets nested writes return to the parent; an
                // exception in WriteTo leaves m_CurrentElement pointing at the child.
                m_CurrentElement = oldElement;
            }
        }

        /// <summary>
        /// Metoda pro serializaci serializovatelného objektu.
        /// Zpětná kompatibilita.
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Klíčované Jméno</param>
        /// <param name="obj">Serializovaný objekt</param>
        public void WriteObject(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteObjectCore(ns, keyName, obj, false, false);
        }

        /// <summary>
        /// Metoda pro serializaci abstraktního objektu. Spolu s objektem se ukládá jeho type Id.
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="keyName">Kličové jméno</param>
        /// <param name="obj">Serializovaný objekt</param>
        public void WriteAbstractObject(string ns, string keyName, IRalrovoSerializable obj)
        {
            WriteObjectCore(ns, keyName, obj, true, false);
        }

        /// <summary>
        /// Zapíše obsah objektu do aktuálního elementu, nebo referenci na již zapsaný objekt.
        /// </summary>
        private void WriteObjectCoreCore(IRalrovoSerializable obj)
        {
            // jak zjistit, že jde o opakovaný výskyt objektu?
            //  podívat se do m_SerializedObjects, jestli tam takový objekt už existuje
            //  POZOR: proměnná m_CurrentElement se mění každým voláním serializace,
            //    slovník m_SerializedObjects je vyprázdňován při vstupu do WriteRoot 

            if (!(obj is ValueType)
                && m_SerializedObjects.TryGetValue(obj, out SerializationInfo xi)
                )
            {
                // jde o opakovaný výskyt objektu
                // původnímu elementu se případně přidělí identifikátor a sem se zapíše reference
                if (xi.Uid == 0)
                {
                    // Uids are handed out lazily, only to objects met a second time, so single-use
                    // objects carry no r:def; the first shared object gets 1 because WriteRoot
                    // resets the counter.
                    xi.Uid = m_Uid;
                    // The r:def goes onto the element written at the first occurrence, which may
                    // already be closed; this works because JObjects stay mutable until the tree
                    // is written out.
                    EnsureAttribute(xi.WriteObject, DefReferenceAttributeName, m_Uid);
                    m_Uid++;
                }

                // The repeat occurrence gets only an r:ref attribute and the object's own WriteTo
                // is skipped, so its data appears once in the document.
                EnsureAttribute(m_CurrentElement, RefReferenceAttributeName, xi.Uid);
                return;
            }
            else
            {
                // jde o první výskyt objektu
                // vytvoř novou položku do m_SerializedObjects
                if (!(obj is ValueType))
                {
                    var si = new SerializationInfo(m_CurrentElement);
                    var type = obj.GetType();
                    if (type.IsGenericType && m_GenericsAllowed)
                    {
                        EnsureAttribute(si.WriteObject, GenericAttributeName, CreateGenericAttributeValue(type));
                    }
                    // Registered before WriteTo so that a cycle back to this object during its own
                    // serialization is written as a reference instead of recursing forever.
                    m_SerializedObjects.Add(obj, si);
                }
            }
            obj.WriteTo(this);
        }

        /// <summary>
        /// Proveze Zapsání <see cref="IList{T}"/> obsažen v obsahu obecně typové objektu proměnné type.
        /// </summary>
        /// <typeparam name="T">Generický typ <see cref="IRalrovoSerializable"/>.</typeparam> 
        /// <param name="ns">Namespace, kdě se metoda provádí.</param>
        /// <param name="listKeyName">Jméno ObjectListu.</param>
        /// <param name="elementKeyName">Jméno Elementů.</param>
        /// <param name="objs"><see cref="IEnumerable"/> objektů k serializaci.</param>
        /// <param name="saveTypeId">Zda se ukládá type Id.</param>
        /// <param name="getElementKeyFromElement">Zda se jméno elementu bere z objektu.</param>
        private void WriteListOfObjectsCore<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs, bool saveTypeId, bool getElementKeyFromElement)
            where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore<T>(ns, listKeyName, ns, elementKeyName, objs, saveTypeId, getElementKeyFromElement);
        }

        /// <summary>
        /// Metoda pro zápis listu obecného typu typu type.
        /// </summary>
        /// <typeparam name="T">Generický typ <see cref="IRalrovoSerializable"/>.</typeparam> 
        /// <param name="listNs">JsonObjectList jmenný prostor.</param>
        /// <param name="listKeyName">Jméno JsonObjectListu.</param>
        /// <param name="elementNs">JsonObject jmenný prostor.</param>
        /// <param name="elementKeyName">Jméno JsonObjectu.</param>
        /// <param name="objs">Ukládané objekty, které jsou součástí Listu.</param>
        /// <param name="saveTypeId">Podmínka pro uložení Type Id.</param>
        /// <param name="getElementKeyFromElement">Zda se jméno elementu bere z objektu.</param>
        private void WriteListOfObjectsCore<T>(string listNs, string listKeyName, string elementNs, string elementKeyName, IEnumerable<T> objs, bool saveTypeId, bool getElementKeyFromElement)
            where T : IRalrovoSerializable
        {
            if (objs == null)
            {
                throw new ArgumentNullException("serialized list must not be null");
            }

            var oldElement = m_CurrentElement;

            var elements = new JArray();

            var prop = new JProperty(EnsureNamespaceAndGetFqName(listNs, listKeyName), elements);
            m_CurrentElement.Add(prop);

            foreach (T firstObj in (IEnumerable<T>)objs)
            { 
                IRalrovoSerializable obj = firstObj;
                if (obj != null)
                {
                    var e = new JObject();
                    var ep = new JObject();
                    e.Add(new JProperty(EnsureNamespaceAndGetFqName(elementNs, ResolveElementName(obj, elementKeyName, getElementKeyFromElement)), ep));
                    elements.Add(e);

                    // m_CurrentElement is restored only once after the loop, so each item must be
                    // written before the next replaces it.
                    m_CurrentElement = ep;
                    WriteObjectCoreCore(obj);

                    if (saveTypeId)
                    {
                        EnsureAttribute(ep, TypeReferenceAttributeName, obj.TypeId);
                    }
                }
                else
                {
                    // A null item is kept as the "r:null" string so positions in the list are
                    // preserved.
                    elements.Add(new JValue(NullElementName));
                }
            }
            m_CurrentElement = oldElement;
        }


        #region Metody v interface vyžadované tělíčka

        /// <summary>
        /// Metoda viz. WriteListOfObjectsCore. Metoda pro zápis jednotlivých položek generických objektů typu type.
        /// </summary>
        /// <typeparam name="T">Jakýkoliv třída implementující <see cref="IRalrovoSerializable"/>.</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="listKeyName">Jméno listu</param>
        /// <param name="elementKeyName">Jméno serializovaného elementu</param>
        /// <param name="objs">Serializační <see cref="IEnumerable"/> objektů, které mají být přidany do elementu keyName v listu listKeyName</param>
        public void WriteListOfObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs)
            where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore<T>(ns, listKeyName, elementKeyName, objs, false, false);
        }

        /// <summary>
        /// Metoda pro zápis hodnot obecného Listu do elementu generického atribut. 
        /// Viz. WriteListOfObjectsCore
        /// </summary>
        /// <typeparam name="T">Jakýkoliv třída implementující <see cref="IRalrovoSerializable"/>.</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="listKeyName">Jméno serializovaného Listu</param>
        /// <param name="elementKeyName">Jméno Prvku v listu</param>
        /// <param name="objs">Seralizační <see cref="IEnumerable"/> objektů, které mají být přidany do elementu elementKeyName v listu listKeyName</param>
        public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs)
            where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore<T>(ns, listKeyName, elementKeyName, objs, true, false);
        }

        /// <summary>
        /// Určí jméno elementu pro serializovaný objekt.
        /// </summary>
        /// <param name="obj">Serializovaný <see cref="IRalrovoSerializable"/> objekt.</param>
        /// <param name="elementName">Zadané jméno elementu.</param>
        /// <param name="getElementKeyFromElement">Zda se jméno bere z objektu.</param>
        /// <returns>Jméno elementu k serializaci</returns>
        private string ResolveElementName(IRalrovoSerializable obj, string elementName, bool getElementKeyFromElement)
        {
            if (getElementKeyFromElement)
            {
                // Falls back to "object" when the object supplies no name.
                return (obj.DefaultName ?? "object");
            }
            else
            {
                return elementName;
            }
        }

        private IEnumerable<T> GetSingleObjectEnumerator<T>(T obj)
        {
            yield return obj;
        }

        /// <summary> 
        /// Metoda pro serializaci obecných vlastností objektu. 
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="propertyKeyName">Jméno Serializovaného Objektu</param>
        /// <param name="obj">Serializovaný Objekt</param>
        public void WriteAbstractObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
        {
            this.WriteListOfObjectsCore<IRalrovoSerializable>(ns, propertyKeyName, null, this.GetSingleObjectEnumerator<IRalrovoSerializable>(obj), true, true);
        }

        /// <summary>
        /// Metoda pro serializaci obecných vlastností objektu.
        /// </summary>
        /// <param name="propertyNs">Jmenný prostor vlastnosti</param>
        /// <param name="propertyKeyName">Jméno serializovaného objektu</param>
        /// <param name="keyNs">Jmenný prostor pro klíč</param>
        /// <param name="keyName">Klíčové jméno</param>
        /// <param name="obj">Serializovaný objekt</param>
        public void WriteAbstractObjectProperty(string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj)
        {
            this.WriteListOfObjectsCore<IRalrovoSerializable>(propertyNs, propertyKeyName, keyNs, keyName, this.GetSingleObjectEnumerator<IRalrovoSerializable>(obj), true, false);
        }

        /// <summary>
        /// Metoda pro serializaci objektů. 
        /// </summary>
        /// <typeparam name="T">Jakýkoliv třída implementující <see cref="IRalrovoSerializable"/>.</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="listKeyName">Jméno serializovaného Listu</param>
        /// <param name="objs">Serializovaný objekt <see cref="IEnumerable"/></param>
        public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, IEnumerable<T> objs)
            where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore<T>(ns, listKeyName, null, objs, true, true);
        }

        /// <summary>
        /// Metoda pro serializaci obecných objektů. 
        /// </summary>
        /// <typeparam name="T">Jakýkoliv třída implementující <see cref="IRalrovoSerializable"/>.</typeparam>
        /// <param name="ns">Namespace</param>
        /// <param name="listKeyName">Jméno serializovaného Listu</param>
        /// <param name="objs">Serializovaný objekt <see cref="IEnumerable"/></param>
        public void WriteListOfObjects<T>(string ns, string listKeyName, IEnumerable<T> objs)
            where T : IRalrovoSerializable
        {
            this.WriteListOfObjectsCore<T>(ns, listKeyName, null, objs, false, true);
        }

        /// <summary>
        /// Metoda pro serializaci obecných vlastností. 
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <param name="propertyKeyName">Jméno serializovaného Klíče</param>
        /// <param name="obj">Serializovaný objekt</param>
        public void WriteObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
        {
            this.WriteListOfObjectsCore<IRalrovoSerializable>(ns, propertyKeyName, null, this.GetSingleObjectEnumerator<IRalrovoSerializable>(obj), false, true);
        }

        #endregion

        #endregion

        #endregion

        #region Metody bez J.U.I.C.E. systému;Comement

        #region Metody z legacy op.eScape

        /// <summary>
        /// Komentáře se do JSON nezapisují.
        /// </summary>
        /// <param name="comment">Komentář</param>
        public void WriteComment(string comment)
        {
        }

        #endregion

        #endregion
    }

    internal class SerializationInfo
    {
        public int Uid;
        public JObject WriteObject;

        public SerializationInfo(JObject obj)
        {
            Uid = 0;
            WriteObject = obj;
        }
    }
}
