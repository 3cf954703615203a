using RALROVO.Core.Persistence.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace RALROVO.Core.Persistence.Json
{
	/// <summary>
	/// Represents a serialzation class which can serialize or deserialize ralrovo serializable objects, lists of ralrovo serializable
	/// objects or primitive values into/from Json document.
	/// </summary>
	public partial class RalrovoJsonSerializer : IReader, IWriter
	{
		/// <summary>
		/// Represents a name of property containing JSON document attributes collection.
		/// </summary>
		internal const string AttrPropertyName = "@";

		/// <summary>
		/// Represents an internal prefix for namespace containing attribute references.
		/// </summary>
		internal const string ReferencesNamespacePrefix = @"r";

		/// <summary>
		/// Represents the name of un internal namespace containing attribute references.
		/// </summary>
		internal const string ReferencesNamespace = @"http://schemas.vendor.example/serialization/references";

		/// <summary>
		/// Stream from/to which the serialzation/deserialization should be performed.
		/// </summary>
		Stream m_Stream;

        SerializationParameters m_SerializationParameters;
		bool m_GenericsAllowed;
		/// <summary>
		/// XML document from which to read the serialized objects or to which serialize the objects.
		/// </summary>
		JObject m_Document;

		/// <summary>
		/// Right now processed serialized element. This is a current element in the m_Document XML tree.
		/// </summary>
		JObject m_CurrentElement;

		/// <summary>
		/// Table of (TypeId, type) pairs. This table is used when reading IRalrovoSerializable objects to recognize concrete type
		/// from the type ID specified in the serialization document.
		/// </summary>
		static Dictionary<Guid, Type> m_AbstractObjectIdentifications = new Dictionary<Guid, Type>();

		Dictionary<string, IRalrovoSerializable> m_DeserializedObjects;
		Dictionary<string, IRalrovoSerializable> m_ObjectsToRead;

		#region Internal constants

		internal const string InvalidRef = @"";

		/// <summary>
		/// Represents a name of attribute which contains TypeId value for IRalrovoSerializable objects.
		/// </summary>
		internal static string TypeReferenceAttributeName = @"r:" + @"type";

		/// <summary>
		/// Represents a name of attribute which contains reference id of an object.
		/// </summary>
		internal static string DefReferenceAttributeName = @"r:" + @"def";

		/// <summary>
		/// Represents a name of attribute which contains a reference to an object defined anywhere in the serialized document.
		/// </summary>
		internal static string RefReferenceAttributeName = @"r:" + @"ref";

		/// <summary>
		/// Represents a name of attribute which contains complete type name together with assembly name for serialized generics.
		/// </summary>
		internal static string GenericAttributeName = @"r:" + @"generic";

		/// <summary>
		/// Name of element which represents an empty 
		/// </summary>
		internal static string NullElementName = @"r:" + @"null";
		#endregion

		#region Json properties

		JObject m_ObjectNamespaces;
		Dictionary<string, string> m_NamespaceMapping;
		#endregion

		Dictionary<IRalrovoSerializable, SerializationInfo> m_SerializedObjects;
		int m_Uid;

		/// <summary>
		/// The table is filled once from every assembly loaded when the class is first used;
		/// assemblies loaded later need an explicit call to a Populate method.
		/// </summary>
		static RalrovoJsonSerializer()
		{
			PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
		}

		private RalrovoJsonSerializer(SerializationParameters serializationParameters, bool genericsAllowed)
		{
			m_Document = null;
			m_GenericsAllowed = genericsAllowed;

			m_SerializedObjects = new Dictionary<IRalrovoSerializable, SerializationInfo>();
			m_NamespaceMapping = new Dictionary<string, string>();

			m_DeserializedObjects = new Dictionary<string, IRalrovoSerializable>();
			m_ObjectsToRead = new Dictionary<string, IRalrovoSerializable>();

			m_SerializationParameters = serializationParameters ?? new SerializationParameters();
		}

		/// <summary>
		/// Creates a new instance of JsonSerializer class with given stream from/to which the serialization/deserialization
		/// should occure.
		/// </summary>
		/// <param name="str">Stream from/to which the serialization/deserialization should occure.</param>
		/// <param name="serializationParameters">Serialization parameters.</param>
		public RalrovoJsonSerializer(
				Stream str, 
				SerializationParameters serializationParameters = null) 
			: this(serializationParameters, false)
		{
			m_Stream = str;
		}

		public SerializationParameters SerializationParameters
		{
			get { return m_SerializationParameters; }
			set
			{
				// Null is rejected here, while the constructor replaces a null argument with a new
				// default instance.
				if (value == null)
					throw new ArgumentNullException("SerializationParameters");
				m_SerializationParameters = value;
			}
		}

	    public bool TryGetSerializationParameter<T>(string key, out T serParam)
	    {
	        if (m_SerializationParameters != null)
	        {
                return m_SerializationParameters.TryGetData(key, out serParam);
	        }

	        serParam = default(T);
            return false;
	    }

	    static bool SerializableTypeFilter(Type t, object criteria)
		{
			return t == typeof(IRalrovoSerializable);
		}

		/// <summary>
		/// Inserts all types implementing IRalrovoSerializable interface found in the given appDomain into the table of concrete 
		/// types that can serialize/deserialize abstract objects.
		/// </summary>
		public static void PopulateAbstractObjectIdentificationTable(AppDomain appDomain)
		{
			if (appDomain == null)
				return;

			PopulateAbstractObjectIdentificationTable(appDomain.GetAssemblies());
		}

		/// <summary>
		/// Inserts all types implementing IRalrovoSerializable interface found in the given call assembly into the table of concrete 
		/// types that can serialize/deserialize abstract objects.
		/// </summary>
		public static void PopulateAbstractObjectIdentificationTable()
		{
			PopulateAbstractObjectIdentificationTable(Assembly.GetCallingAssembly());
		}

		public static void PopulateAbstractObjectIdentificationTable(params Assembly[] assemblies)
		{
			// Registration runs under a lock on the shared static table; the Guid-and-type
			// overload below writes to it without taking that lock.
			lock (m_AbstractObjectIdentifications)
			{
				foreach (Assembly ass in assemblies)
				{
					// GetTypes throws ReflectionTypeLoadException if any type of the assembly
					// cannot be loaded; the types that did load are used then.
					Type[] types;
					try
					{
						types = ass.GetTypes();
					}
					catch (ReflectionTypeLoadException ex)
					{
						types = ex.Types.Where(x => x != null).ToArray();
					}

					foreach (Type t in types)
					{
						if (t.IsAbstract)
							continue;
						Type[] serInterfaces = t.FindInterfaces(SerializableTypeFilter, null);

						if (serInterfaces == null || serInterfaces.Length == 0)
							continue;

						Guid typeId =
							SerializationGuidAttribute.GetTypeGuid(t);

						// Types without a serialization Guid are skipped, so they can only be read
						// where the concrete type is known.
						if (typeId != Guid.Empty)
						{
							// A later type with the same Guid replaces the earlier one.
							m_AbstractObjectIdentifications[typeId] = t;
						}
					}
				}
			}
		}

		/// <summary>
		/// Inserts a type implementing <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface into the table 
		/// of concrete types that can serialize/deserialize abstract objects.
		/// </summary>
		/// <param name="id">Id of the type which should be stored in the document. Used when deserializing abstract objects.</param>
		/// <param name="t">Type to store in the database of available types.</param>
		public static void PopulateAbstractObjectIdentificationTable(Guid id, Type t)
		{
			Type[] serInterfaces = t.FindInterfaces(SerializableTypeFilter, null);

			if (serInterfaces != null && serInterfaces.Length > 0)
			{
				m_AbstractObjectIdentifications[id] = t;
				return;
			}

			throw new ArgumentException("table must be populated only with serializable objects");
		}

		private T CreateObject<T>(Type t, string generic, params object[] ctorParams)
		{
			// An empty or null generic attribute means the concrete type t is created with the
			// given constructor arguments.
			if (generic == null || generic == string.Empty)
				return (T) Activator.CreateInstance(t, ctorParams);

			return (T) CreateGenericObject(generic, ctorParams);
        }

		private IRalrovoSerializable CreateObject(Type t, string generic, params object[] ctorParams)
		{
			if (generic == null || generic == string.Empty)
				return Activator.CreateInstance(t, ctorParams) as IRalrovoSerializable;

			return CreateGenericObject(generic, ctorParams) as IRalrovoSerializable;
		}

		private object CreateGenericObject(string generic, params object[] ctorParams)
		{
			Type t = Type.GetType(generic);

			// A type that cannot be resolved leaves t null, which passes this check and fails in
			// Activator.CreateInstance instead.
			if (t != null && (!t.IsGenericType || !typeof(IRalrovoSerializable).IsAssignableFrom(t)))
				throw new ArgumentException("generic type must be a generic ralrovo serializable type", "generic");

			return Activator.CreateInstance(t, ctorParams);
		}

		/// <summary>
		/// Double, DateTime and TimeSpan are parsed with XmlConvert, matching the format XmlConvert
		/// produces for them; nullable types are unwrapped to their underlying type first.
		/// </summary>
		private object ConvertValue(Type t, string value)
		{
			if (t == typeof(double))
				return XmlConvert.ToDouble(value);
			if (t == typeof(DateTime))
				return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
			if (t == typeof(TimeSpan))
				return XmlConvert.ToTimeSpan(value);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
				return ConvertValue(t.GetGenericArguments()[0], value);

			return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(value);
		}

		private string EnsureNamespaceAndGetFqName(string ns, string localName)
		{
			string nsIndex;

			if (!m_NamespaceMapping.TryGetValue(ns, out nsIndex))
			{
				// Prefixes are "n" followed by the current count of mapped namespaces; since "r"
				// is always entry 0, user namespaces get n1, n2, and so on in order of first use.
				nsIndex = string.Format(CultureInfo.InvariantCulture, "n{0}", m_NamespaceMapping.Count);
				m_ObjectNamespaces.Add(new JProperty(nsIndex, ns));
				m_NamespaceMapping.Add(ns, nsIndex);
			}

			return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", nsIndex, localName);
		}

		private void EnsureAttribute(JObject obj, string attrFqName, int i)
		{
			EnsureAttribute(obj, attrFqName, i.ToString(CultureInfo.InvariantCulture));
		}

		private void EnsureAttribute(JObject obj, string attrFqName, Guid guid)
		{
			string guidString = XmlConvert.ToString(guid);

			EnsureAttribute(obj, attrFqName, guidString);
		}

		private void EnsureAttribute(JObject obj, string attrFqName, object value)
		{
			// All attributes of an element live in one nested object under the "@" key, created on
			// first use.
			JProperty attribute = obj.Property(AttrPropertyName);

			if (attribute == null)
			{
				attribute =
					new JProperty(AttrPropertyName, new JObject());
				obj.Add(attribute);
			}

			((JObject) attribute.Value).Add(new JProperty(attrFqName, value));
		}

		string ConvertValue<T>(T value)
		{
			// Returns null for types JSON can hold natively, so the caller writes the raw value;
			// other types become an invariant-culture string through their TypeConverter.
			if (((typeof(T).IsPrimitive) || 
				(value is string) || 
				(value is Guid) || 
				(value is decimal) || 
				(value is DateTime) || 
				(value is TimeSpan)))
			{
				return null;
			}

			return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
		}

		/// <summary>
		/// Writes a primitive value as an attribute of the element itemKeyName in the document, if it's not equal to the default
		/// value. If the item is not found in the document, it's created.
		/// </summary>
		/// <typeparam name="T">Type of value to write.</typeparam>
		/// <param name="ns">Namespace of the element to write the attribute to.</param>
		/// <param name="keyName">Name of the element to write the attribute to.</param>
		/// <param name="value">Value to write.</param>
		/// <param name="defaultValue">The default value for the value. The value is not written, if it has given default value.</param>
		public void WriteValueAsAttribute<T>(string ns, string keyName, T value, T defaultValue)
		{
			// Values equal to the default are omitted entirely, so the reader must supply that
			// default when the key is absent.
			if (!Equals(value, defaultValue))
				WriteValueAsAttribute(ns, keyName, value);
		}

		/// <summary>
		/// Writes a primitive value as an attribute of the element itemKeyName in the document. If the item is not found in the document,
		/// it's created.
		/// </summary>
		/// <typeparam name="T">Type of value to write.</typeparam>
		/// <param name="ns">Namespace of the element to write the attribute to.</param>
		/// <param name="keyName">Name of the element to write the attribute to.</param>
		/// <param name="value">Value to write.</param>
		public void WriteValueAsAttribute<T>(string ns, string keyName, T value)
		{
			string fqName = EnsureNamespaceAndGetFqName(ns, keyName);

			EnsureAttribute(m_CurrentElement, fqName, ConvertValue(value) ?? (object) value);
		}

		/// <summary>
		/// Writes a not null value as an attribute of the element itemKeyName in the document. If the item is not found in the document, 
		/// it's created.
		/// </summary>
		/// <typeparam name="T">Type of value to write.</typeparam>
		/// <param name="ns">Namespace of the element to write the attribute to.</param>
		/// <param name="keyName">Name of the element to write the attribute to.</param>
		/// <param name="value">Nullable value to write.</param>
		public void WriteValueAsAttribute<T>(string ns, string keyName, T? value) where T: struct
		{
			// A null value writes nothing.
			if (value != null)
				WriteValueAsAttribute(ns, keyName, value.Value);
		}

		/// <summary>
		/// Writes a primitive value as the text of the element keyName in the document. If the element is not found in the document,
		/// it's created.
		/// </summary>
		/// <typeparam name="T">Type of value to write.</typeparam>
		/// <param name="ns">Namespace of element to write.</param>
		/// <param name="keyName">Name of the element to write.</param>
		/// <param name="value">Value to write.</param>
		public void WriteValueAsElement<T>(string ns, string keyName, T value)
		{
			JProperty element = new JProperty(EnsureNamespaceAndGetFqName(ns, keyName), ConvertValue(value) ?? (object) value);
			m_CurrentElement.Add(element);
		}

		/// <summary>
		/// Writes a primitive value as an attribute of the element itemKeyName in the document, if it's not equal to the default
		/// value. If the item is not found in the document, it's created.
		/// </summary>
		/// <typeparam name="T">Type of value to write.</typeparam>
		/// <param name="ns">Namespace of the element to write the attribute to.</param>
		/// <param name="keyName">Name of the element to write the attribute to.</param>
		/// <param name="value">Value to write.</param>
		/// <param name="defaultValue">The default value for the value. The value is not written, if it has given default value.</param>
		public void WriteValueAsElement<T>(string ns, string keyName, T value, T defaultValue)
		{
			if (!Equals(value, defaultValue))
				WriteValueAsElement(ns, keyName, value);
		}

		/// <summary>
		/// Writes given IRalrovoSerializable object as an element keyName to the root of the document with information
		/// about its concrete type. The object can be abstract or concrete object.
		/// </summary>
		/// <param name="ns">Namespace of element of the document to store the object in.</param>
		/// <param name="keyName">Name of element of the document to store the object in.</param>
		/// <param name="obj">Object to serialize.</param>
		public void WriteAbstractRoot(string ns, string keyName, IRalrovoSerializable obj)
		{
			WriteRoot(ns, keyName, obj, true);
		}

		/// <summary>
		/// Writes given <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> object as an element keyName to the root 
		/// of the document. No information about the type of the object is written.
		/// </summary>
		/// <param name="ns">Namespace of element of the document to store the object in.</param>
		/// <param name="keyName">Name of element of the document to store the object in.</param>
		/// <param name="obj">Object to serialize.</param>
		public void WriteRoot(string ns, string keyName, IRalrovoSerializable obj)
		{
			WriteRoot(ns, keyName, obj, false);
		}

		void WriteRoot(string ns, string keyName, IRalrovoSerializable obj, bool saveTypeId)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("serialized object must not be null");
			}

			#region Document Preparation

			// Every root write starts a fresh namespace table, reference table and id counter, so
			// ids and n-prefixes are numbered per document and never carry over between calls.
			m_NamespaceMapping.Clear();
			m_SerializedObjects.Clear();

			m_Uid = 1;
			m_ObjectNamespaces = new JObject();
			// The references namespace is registered under the fixed prefix "r" before any other,
			// which is why the attribute names such as "r:def" and "r:ref" can be hard-coded
			// without going through EnsureNamespaceAndGetFqName.
			m_NamespaceMapping.Add(ReferencesNamespace, ReferencesNamespacePrefix);
			m_ObjectNamespaces.Add(new JProperty(ReferencesNamespacePrefix, ReferencesNamespace));

			JObject document = new JObject();
			JObject namespaces = new JObject();
			JObject rootElement = new JObject();

			// The root key is resolved after "r" is registered, so the first user namespace gets
			// "n1" (the mapping already holds one entry), e.g. ns "a" with keyName "Root" gives
			// "n1:Root".
			JProperty root = new JProperty(EnsureNamespaceAndGetFqName(ns, keyName), namespaces);
			rootElement.Add(root);
			document.Add(new JProperty("ns", m_ObjectNamespaces));
			document.Add(new JProperty("doc", rootElement));


			// Attributes and child elements of the root object are written into this inner object,
			// which sits under the root key; "ns" holds the prefix table and "doc" the content.
			m_CurrentElement = namespaces;

			#endregion

			WriteObjectCoreCore(obj);

			// The type id is added after the object's own content, so it lands in the same "@"
			// object as any def attribute the content created.
			if (saveTypeId)
			{
				EnsureAttribute(namespaces, TypeReferenceAttributeName, obj.TypeId);
			}

			if (m_Stream != null)
			{
				// The writer is opened with leaveOpen true, so the caller's stream stays open
				// after writing; with a null stream the document is built and then discarded.
				using (StreamWriter writer = new StreamWriter(m_Stream, Encoding.UTF8, 16384, true))
				using (JsonTextWriter jsonWriter = new JsonTextWriter(writer))
				{
					jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
					document.WriteTo(jsonWriter);
				}
			}

			// Tables are cleared again after writing so no object references are held between
			// calls.
			m_NamespaceMapping.Clear();
			m_SerializedObjects.Clear();

			m_ObjectNamespaces = null;
		}

		void WriteObjectCore(string ns, string keyName, IRalrovoSerializable obj, bool saveTypeId, bool getElementKeyFromElement)
		{
			// A null object writes nothing at all, unlike the property methods which record a null
			// marker.
			if (obj != null)
			{
				JObject oldCurrentElement = m_CurrentElement;

				JObject namespaces = new JObject();
				JProperty element = new JProperty(
					EnsureNamespaceAndGetFqName(ns, ResolveElementName(obj, keyName, getElementKeyFromElement)), 
					namespaces);
				m_CurrentElement.Add(element);
				m_CurrentElement = namespaces;

				WriteObjectCoreCore(obj);

				if (saveTypeId)
				{
					EnsureAttribute(namespaces, TypeReferenceAttributeName, obj.TypeId);
				}

				// Restores the parent so later writes by the caller go to the parent element, not
				// into this child.
				m_CurrentElement = oldCurrentElement;
			}
		}

		/// <summary>
		/// Writes given <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> object as an element keyName in the document.
		/// Concrete type of the object is expected to be specified because of the fact it must not be abstract.
		/// </summary>
		/// <param name="ns">Namespace of element of the document to store the object in.</param>
		/// <param name="keyName">Name of element of the document to store the object in.</param>
		/// <param name="obj">Object to serialize.</param>
		public void WriteObject(string ns, string keyName, IRalrovoSerializable obj)
		{
			WriteObjectCore(ns, keyName, obj, false, false);
		}

		/// <summary>
		/// Writes given <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> object as an element keyName in the document 
		/// with information about its concrete type. The object can be abstract or concrete object.
		/// </summary>
		/// <param name="ns">Namespace of element of the document to store the object in.</param>
		/// <param name="keyName">Name of element of the document to store the object in.</param>
		/// <param name="obj">Object to serialize.</param>
		public void WriteAbstractObject(string ns, string keyName, IRalrovoSerializable obj)
		{
			WriteObjectCore(ns, keyName, obj, true, false);
		}

		void WriteObjectCoreCore(IRalrovoSerializable obj)
		{
			SerializationInfo info;
			bool isStruct = obj is ValueType;

			// An object already written is not written again: on its second meeting the first
			// element gets a def id (assigned lazily, so only objects actually shared carry one)
			// and the current element gets a ref to that id. Value types are skipped because boxed
			// copies would never be the same reference.
			if (!isStruct && m_SerializedObjects.TryGetValue(obj, out info))
			{
				// Uid 0 means "written once, never referenced yet"; ids therefore start at 1 so 0
				// can mark this state.
				if (info.Uid == 0)
				{
					info.Uid = m_Uid;
					EnsureAttribute(info.WriteObject, DefReferenceAttributeName, m_Uid);
					++m_Uid;
				}

				EnsureAttribute(m_CurrentElement, RefReferenceAttributeName, info.Uid);
				return;
			}

			if (!isStruct)
			{
				// The info is registered before WriteTo runs, so an object that reaches itself
				// through its own properties produces a ref instead of recursing without end.
				info = new SerializationInfo(m_CurrentElement);

				Type t = obj.GetType();

				// m_GenericsAllowed is only set through the private constructor; the public
				// constructor passes false, so this attribute is not written by instances built
				// that way.
				if (t.IsGenericType && m_GenericsAllowed)
				{
					EnsureAttribute(info.WriteObject, GenericAttributeName, CreateGenericAttributeValue(t));
				}

				m_SerializedObjects.Add(obj, info);
			}

			obj.WriteTo(this);
		}

		void WriteListOfObjectsCore<T>(
				string ns, 
				string listKeyName, 
				string elementKeyName, 
				IEnumerable<T> objs, 
				bool saveTypeId, 
				bool getElementKeyFromElement) 
			where T: IRalrovoSerializable
		{
			// The element namespace is the list namespace in this overload.
			WriteListOfObjectsCore(ns, listKeyName, ns, elementKeyName, objs, saveTypeId, getElementKeyFromElement);
		}

		void WriteListOfObjectsCore<T>(
				string listNs, 
				string listKeyName, 
				string elementNs, 
				string elementKeyName, 
				IEnumerable<T> objs, 
				bool saveTypeId, 
				bool getElementKeyFromElement) 
			where T: IRalrovoSerializable
		{
			// An empty sequence still writes the list key with an empty array.
			if (objs == null)
				throw new ArgumentNullException("serialized list must not be null");

			JObject oldCurrentElement = m_CurrentElement;

			JArray listElement = new JArray();
			JProperty list = new JProperty(EnsureNamespaceAndGetFqName(listNs, listKeyName), listElement);
			m_CurrentElement.Add(list);

			foreach (T item in objs)
			{
				// A null item becomes the string value "r:null" in the array, which keeps item
				// positions intact.
				IRalrovoSerializable ralrovoItem = item as IRalrovoSerializable;

				if (ralrovoItem != null)
				{
					// Each array item is an object with a single key, so every item can carry its
					// own element name, as when names come from DefaultName.
					JObject itemObject = new JObject();
					JObject namespaces = new JObject();
					JProperty element = new JProperty(
						EnsureNamespaceAndGetFqName(elementNs, ResolveElementName(ralrovoItem, elementKeyName, getElementKeyFromElement)),
						namespaces);
					itemObject.Add(element);
					listElement.Add(itemObject);
					m_CurrentElement = namespaces;

					WriteObjectCoreCore(ralrovoItem);

					if (saveTypeId)
					{
						EnsureAttribute(namespaces, TypeReferenceAttributeName, ralrovoItem.TypeId);
					}
				}
				else
				{
					listElement.Add(new JValue(NullElementName));
				}
			}

			// The current element is restored only after the loop; an exception thrown midway
			// leaves it pointing into the list.
			m_CurrentElement = oldCurrentElement;
		}

		/// <summary>
		/// Writes a list of objects implementing <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface with the help of
		/// objects defined in <see cref="RALROVO.Core.Persistence.Serialization"/>.auxiliary namespace. No information about the types of 
		/// the objects is serialized (this is suitable if all objects are of the same type but you might need to set the concrete types
		/// of the objects when reading the list).
		/// </summary>
		/// <typeparam name="T">Type of objects in the list.</typeparam>
		/// <param name="ns">Namespace of element to write the list to.</param>
		/// <param name="listKeyName">Name of element to write the list to.</param>
		/// <param name="elementKeyName">Name of element the list items are put to.</param>
		/// <param name="objs">List of objects to serialize.</param>
		public void WriteListOfObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T: IRalrovoSerializable
		{
			WriteListOfObjectsCore(ns, listKeyName, elementKeyName, objs, false, false);
		}

		/// <summary>
		/// Writes a list of objects implementing <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface with
		/// the help of objects defined in <see cref="RALROVO.Core.Persistence.Serialization"/>.auxiliary namespace. Only the base 
		/// type id of the objects will be saved into the serialization document.
		/// </summary>
		/// <typeparam name="T">Type of objects in the list.</typeparam>
		/// <param name="ns">Namespace of element to write the list to.</param>
		/// <param name="listKeyName">Name of element to write the list to.</param>
		/// <param name="elementKeyName">Name of element the list items are put to.</param>
		/// <param name="objs">List of objects to serialize.</param>
		public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T: IRalrovoSerializable
		{
			WriteListOfObjectsCore(ns, listKeyName, elementKeyName, objs, true, false);
		}

		string ResolveElementName(IRalrovoSerializable obj, string elementName, bool getElementKeyFromElement)
		{
			// Falls back to "object" when the object supplies no default name.
			if (getElementKeyFromElement)
			{
				if (obj.DefaultName == null)
				{
					return "object";
				}

				return obj.DefaultName;
			}

			return elementName;
		}

		IEnumerable<T> GetSingleObjectEnumerator<T>(T obj)
		{
			yield return obj;
		}

		/// <summary>
		/// Writes given <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> object as an element keyName (from the default 
		/// name of the object) in the document with information about its concrete type. This method is used when storing properties 
		/// which are of type of <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface or of inherited value.
		/// This method is used with abstract objects where the concrete object can be written to the document.
		/// </summary>
		/// <param name="ns">Namespace of element of the document to write the object to.</param>
		/// <param name="propertyKeyName">Name of element of the document to write the object to.</param>
		/// <param name="obj">Object to serialize.</param>
		public void WriteAbstractObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
		{
			// A single property is written as a one-item list, so a null object still leaves the
			// key with "r:null" inside rather than omitting it.
			WriteListOfObjectsCore(ns, propertyKeyName, null, GetSingleObjectEnumerator(obj), true, true);
		}

		public void WriteAbstractObjectProperty(string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj)
		{
			WriteListOfObjectsCore(propertyNs, propertyKeyName, keyNs, keyName, GetSingleObjectEnumerator(obj), true, false);
		}

		/// <summary>
		/// Writes a list of objects implementing <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface.
		/// </summary>
		/// <typeparam name="T">The element type. Base object of the type of the list must implement the <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface.</typeparam>
		/// <param name="ns">The element namespace.</param>
		/// <param name="listKeyName">Name of the list.</param>
		/// <param name="objs">Object list to save.</param>
		public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T: IRalrovoSerializable
		{
			WriteListOfObjectsCore(ns, listKeyName, null, objs, true, true);
		}

		/// <summary>
		/// Writes a list of objects implementing <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface.
		/// </summary>
		/// <typeparam name="T">The element type. Base object of the type of the list must implement the <see cref="RALROVO.Core.Persistence.Serialization.IRalrovoSerializable"/> interface.</typeparam>
		/// <param name="ns">The element namespace.</param>
		/// <param name="listKeyName">Name of the list.</param>
		/// <param name="objs">Object list to save.</param>
		public void WriteListOfObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T: IRalrovoSerializable
		{
			WriteListOfObjectsCore(ns, listKeyName, null, objs, false, true);
		}

		/// <summary>
		/// Writes given IRalrovoSerializable object as an element keyName (from the default name of the object) in the document with information
		/// about its concrete type. This method is used when storing properties which are of type of IRalrovoSerializable interface or of
		/// inherited value. The object must not be abstract.
		/// </summary>
		/// <param name="ns">Namespace of element of the document to write the object to.</param>
		/// <param name="propertyKeyName">Name of element of the document to write the object to.</param>
		/// <param name="obj">Object to serialize.</param>
		public void WriteObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
		{
			WriteListOfObjectsCore(ns, propertyKeyName, null, GetSingleObjectEnumerator(obj), false, true);
		}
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
