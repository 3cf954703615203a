/*
 * Reads and writes objects through an IReader and IWriter by walking the serializable, writable
 * property definitions that the DefinitionManager assigns to each object's definition. Per
 * property, a read or write delegate is built once by reflection and cached. The delegate's
 * value-type dispatch chooses between plain elements, CompositeValue wrappers, item lists for
 * sequences and key/value lists for dictionaries. Aggregable properties use one element per
 * property dictionary, named ShortName, an underscore and the dictionary's InternalId, and the
 * dictionary in use is taken from a CallContext slot. Initialize and Finish keep a nesting counter
 * in CallContext, so only the outermost pair runs its actions.
 */
namespace RALROVO.ApplicationModel.Infrastructure.Document
{
  using Core.Collections;
  using Core.Persistence.Serialization;
  using Definitions;
  using static Definitions.BaseProperties;
  using Core.Extensions;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.Remoting.Messaging;
  using System.Threading.Tasks;

  /// <summary>
  /// Serializes and deserializes property
  /// </summary>
  public static class PropertySerializer
  {
    #region public static methods

    /// <summary>
    /// Reads the property.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="source">The source instance.</param>
    public static void ReadProperties(IReader reader, object source)
    {
      // Properties come from the cache keyed by the object's definition and are read in that
      // order. For simple properties, a missing element leaves the object's current value
      // untouched, because MakeReader only sets values that are present.
      foreach (var item in GetPropertiesFromCache(source))
      {
        ReadProperty(reader, source, item);
      }
    }

    /// <summary>
    /// Writes the property.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="source">The source instance.</param>
    public static void WriteProperties(IWriter writer, object source)
    {
      // Properties still at their default value are skipped. Readers therefore have to tolerate
      // missing elements, and ReadProperties does so by not applying absent values.
      foreach (var item in GetPropertiesFromCache(source).Where(x => !x.HasDefaultValue(source)).Select(x => new { property = x, value = x.Get(source) }))
      {
        WriteProperty(writer, source, item.property);
      }
    }

    /// <summary>
    /// Determines whether the instance [has properties to write].
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns>
    ///   <c>true</c> if the instance [has properties to write] otherwise <c>false</c>
    /// </returns>
    public static bool HasPropertiesToWrite(object source)
    {
      // Uses the same default-value filter as WriteProperties, so true means WriteProperties would
      // emit at least one property element.
      return GetPropertiesFromCache(source).Where(x => !x.HasDefaultValue(source)).Any();
    }

    /// <summary>
    /// Writes the object.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="obj">The object.</param>
    public static void WriteObject(IWriter writer, object obj, string elementname)
    {
      // Dispatches to WriteObject<T> with T set to the runtime type of obj, so the value writer is
      // chosen for the concrete type rather than for object. obj must be non-null because GetType
      // is called on it.
      typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name == "WriteObject" && x.IsGenericMethod).First().MakeGenericMethod(obj.GetType()).Invoke(null, new[] { writer, obj, elementname });
    }

    /// <summary>
    /// Reads the object of type T
    /// </summary>
    /// <param name="reader">The reader.</param>
    public static object ReadObject(IReader reader, Type objt, string elementname)
    {
      // Same reflection dispatch for reading: objt becomes T of ReadObject<T>, and the result is
      // returned boxed as object.
      return typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name == "ReadObject" && x.IsGenericMethod).First().MakeGenericMethod(objt).Invoke(null, new object[] { reader, elementname });
    }

    /// <summary>
    /// Writes the object.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="obj">The object.</param>
    public static void WriteObject<T>(IWriter writer, T obj, string elementname)
    {
      Delegate writeAction;
      // The lock serializes access to the shared type-keyed cache, and the factory lambda supplies
      // a writer for T when the cache has none yet.
      lock (ValueWritersCache)
        writeAction = ValueWritersCache.GetCreate(typeof(T), () => MakeValueWriter<T>());
      ((ValueWriteAction<T>)writeAction)(writer, elementname, obj);
    }

    /// <summary>
    /// Reads the object of type T
    /// </summary>
    public static T ReadObject<T>(IReader reader, string elementname)
    {
      Delegate readAction;
      // Same locking pattern as WriteObject<T>, using the reader cache.
      lock (ValueReadersCache)
        readAction = ValueReadersCache.GetCreate(typeof(T), () => MakeValueReader<T>());
      // Only Value is returned. For an absent element Present is false and Value is default(T), so
      // callers cannot tell a missing element from a stored default.
      return ((ValueReadAction<T>)readAction)(reader, elementname).Value;
    }
    #endregion public static methods

    #region private methods

    /// <summary>
    /// Gets the properties from cache.
    /// </summary>
    /// <param name="source">The source.</param>
    private static PropertyDefinitionBase[] GetPropertiesFromCache(object source)
    {
      // The cache key is the definition object, so all instances with the same definition share
      // one array. Only properties that are serializable and not read-only are kept, because each
      // one must be written and later set back on read.
      return m_Cache.GetOrAdd(m_Definition.GetDefinition(source), () => m_Definition.GetDefinition(source).AssignedProperties.Select(x => x.Value.BaseProperty).Where(x => x.IsSerializable() && !x.IsReadonly).ToArray());
    }

    /// <summary>
    /// Writes the property.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="source">The source instance.</param>
    /// <param name="property">The property.</param>
    private static void WriteProperty(IWriter writer, object source, PropertyDefinitionBase property)
    {
      WriteAction writeAction = (wrt, src) => { };
      // When the object supplies a more specific implementing property, that one is used instead
      // of the declared definition. The resolved property is the cache key, so each implementation
      // gets its own delegate.
      property = property.GetImplementingPropertyFor(source) ?? property;
      // The lock covers only the cache lookup and the build below, not the call of the delegate at
      // the end.
      lock (WritersCache)
      if (!WritersCache.TryGetValue(property, out writeAction) && property.GetType().IsGenericType)
      {
        // The property type's generic arguments (its value type T) select MakeWriter<T>, which is
        // reachable only by reflection because T is not known statically here.
        var arguments = property.GetType().GetGenericArguments();
        writeAction = (WriteAction)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeWriter" && x.IsGenericMethod).First().MakeGenericMethod(arguments).Invoke(null, new object[] { property });
        WritersCache[property] = writeAction;
      }
      writeAction(writer, source);
    }

    /// <summary>
    /// Reads the property.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="source">The source instance.</param>
    /// <param name="property">The property.</param>
    private static void ReadProperty(IReader reader, object source, PropertyDefinitionBase property)
    {
      ReadAction readAction = (rdr, src) => { };
      // Resolution to the implementing property mirrors WriteProperty, so a property is read under
      // the same element name it was written with.
      property = property.GetImplementingPropertyFor(source) ?? property;
      lock (ReadersCache)
      if (!ReadersCache.TryGetValue(property, out readAction) && property.GetType().IsGenericType)
      {
        // Generic arguments select MakeReader<T>, the counterpart of MakeWriter<T>.
        var arguments = property.GetType().GetGenericArguments();
        readAction = (ReadAction)typeof(PropertySerializer).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Where(x => x.Name == "MakeReader" && x.IsGenericMethod).First().MakeGenericMethod(arguments).Invoke(null, new object[] { property });
        ReadersCache[property] = readAction;
      }
      readAction(reader, source);
    }
    #endregion private methods

    /// <summary>
    /// Wraps one dictionary entry so it can be written as an object with Key and Value children,
    /// each carried in its own CompositeValue.
    /// </summary>
    [SerializationGuid("7857F791-FADD-491C-90C2-BE4E5EEA021F")]
    internal struct KeyValueWrapper<TKey,TValue> : IRalrovoSerializable
    {
      /// <summary>
      /// Uses the full runtime type name, which includes the closed generic arguments.
      /// </summary>
      public string DefaultName
      {
        get
        { return GetType().FullName; }
      }

      public TKey Key { get; set; }
      public TValue Value { get; set; }

      /// <summary>
      /// The identifier is read from the SerializationGuid attribute on this struct.
      /// </summary>
      public Guid TypeId
      {
        get
        { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
      }

      public void ReadFrom(IReader reader)
      {
        // Key and Value are both read through CompositeValue, so they pass through the same
        // primitive, sealed and polymorphic branches as any other value.
        var k = reader.ReadObject<CompositeValue<TKey>>(SerializationNamespace, "Key");
        var v = reader.ReadObject<CompositeValue<TValue>>(SerializationNamespace, "Value");
        // If either part is missing, the wrapper keeps default Key and Value. MakeDictValueReader
        // then drops entries whose Key is null.
        if (k != null && v != null)
        {
          Key = (TKey)k.Value;
          Value = (TValue)v.Value;
        }
      }

      public void WriteTo(IWriter writer)
      {
        // Key is written before Value, matching the order ReadFrom reads them.
        writer.WriteObject(SerializationNamespace, "Key", new CompositeValue<TKey>(Key));
        writer.WriteObject(SerializationNamespace, "Value", new CompositeValue<TValue>(Value));
      }
    }

    #region writers
    /// <summary>
    /// Writes one property of source. Instances are built by MakeWriter and cached per resolved
    /// property.
    /// </summary>
    internal delegate void WriteAction(IWriter rdr, object source);
    /// <summary>
    /// Writes a value of type T under the given element name. Instances are built by
    /// MakeValueWriter and cached per type.
    /// </summary>
    internal delegate void ValueWriteAction<T>(IWriter rdr, string elementname, T value);

    /// <summary>
    /// The inner value writer is created once, outside the closures, and captured by them, so the
    /// type dispatch runs only when the writer is built.
    /// </summary>
    internal static WriteAction MakeWriter<T>(PropertyDefinitionBase<T> property)
    {
      WriteAction writer = null;
      var innerWriter = MakeValueWriter<T>();
      if (property is SimplePropertyDefinition<T>)
      {
        // A simple property is stored in a single element named by its ShortName.
        writer = (wrt, src) => innerWriter(wrt, property.ShortName, property.Get(src));
      }
      else if (property is AggregablePropertyDefinition<T>)
      {
        writer = (wrt, src) =>
          {
            var p = property as AggregablePropertyDefinition<T>;
            // The current property dictionary decides whether one suffixed element or one per
            // configuration is written.
            var pro = GetCurrentPropertyDictionary();
            if (pro == null)
            {
              // With no current dictionary, every configuration in the global lookup is visited.
              // For example, ShortName "Gain" and a dictionary with InternalId 3 give the element
              // "Gain_3".
              foreach (var pd in GlobalContext.LookupManager.GlobalLookup["configuration"].Select(x => Definitions.BaseProperties.ConfigurationBackstore.Get(x)))
              {
                T val;
                // Configurations for which TryGetValueFrom yields no value produce no element.
                if (p.TryGetValueFrom(src, pd, out val))
                {
                  innerWriter(wrt, property.ShortName + "_" + pd.InternalId, val);
                }
              }
            }
            else
            {
              T val;
              // With a current dictionary set, only that dictionary's value is written.
              if (p.TryGetValueFrom(src, pro, out val))
              {
                innerWriter(wrt, property.ShortName + "_" + pro.InternalId, val);
              }
            }
          };
      }
      else
      {
        // Property kinds other than simple and aggregable are rejected when the writer is built,
        // which happens on the first write of such a property.
        throw new ApplicationException();
      }
      return writer;
    }

    /// <summary>
    /// Carries a read value together with a flag telling whether anything was found. The default
    /// struct value has Present false, and readers return it for missing elements.
    /// </summary>
    internal struct ReadResult<T>
    {

      public ReadResult(T value)
      {
        Present = true;
        Value = value;
      }

      /// <summary>
      /// A null composite means the element was not found.
      /// </summary>
      public ReadResult(CompositeValue<T> value)
      {
        if (value == null)
        {
          Value = default(T);
          Present = false;
        }
        else
        {
          Present = true;
          Value = (T)value.Value;
        }
      }

      /// <summary>
      /// A value equal to defaultValue counts as absent. For example, a string read that returns
      /// null with a null default leaves Present false.
      /// </summary>
      public ReadResult(T value, T defaultValue)
      {
        if (EqualityComparer<T>.Default.Equals(value, defaultValue))
        {
          Value = default(T);
          Present = false;
        }
        else
        {
          Present = true;
          Value = value;
        }
      }

      public readonly bool Present;
      public readonly T Value;
    }

    internal delegate ReadResult<T> ValueReadAction<T>(IReader rdr, string elementname);

    /// <summary>
    /// Holds a value of declared type T as object and serializes it in one of three shapes chosen
    /// from T. Primitives, Uri, Guid, DateTime, TimeSpan, string, enums and non-serializable
    /// structs become a "value" attribute. Sealed types are written inline. All other types get
    /// "type" and "asm" attributes followed by their content, so the runtime type can be recreated.
    /// </summary>
    internal class CompositeValue<T> : IRalrovoSerializable
    {
      public object Value { get; private set; }

      public CompositeValue(T value)
      {
        Value = value;
      }

      /// <summary>
      /// Used by readers to create an empty instance before ReadFrom, and by MakeSeqValueWriter as
      /// a placeholder with null Value.
      /// </summary>
      public CompositeValue()
      {
      }
      public string DefaultName
      {
        get
        { return "value"; }
      }

      public void ReadFrom(IReader reader)
      {
        // This type test must stay identical to the one in WriteTo, or a value would be read in a
        // different shape than it was written.
        if (typeof(T).IsPrimitive || typeof(T) == typeof(Uri) || typeof(T) == typeof(Guid) || typeof(T) == typeof(DateTime) || typeof(T) == typeof(TimeSpan) || typeof(T) == typeof(string) || typeof(T).IsEnum || (typeof(T).IsValueType && !typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T))))
        {
          // A missing attribute yields default(T).
          Value = reader.ReadValueAsAttribute<T>(SerializationNamespace, "value", default(T));
          return;
        }
        else if (typeof(T).IsSealed)
        {
          // T must have a public parameterless constructor. The object is created first, then
          // filled from its IRalrovoSerializable content and from its property definitions.
          Value = Activator.CreateInstance<T>();

          if (typeof(IRalrovoSerializable).IsAssignableFrom(Value.GetType()))
            ((IRalrovoSerializable)Value).ReadFrom(reader);
          ReadProperties(reader, Value);
        }
        else
        {
          // These are the attributes WriteTo stores: the full type name and the simple assembly
          // name.
          var name = reader.ReadValueAsAttribute<string>(SerializationNamespace, "type", (string)null);
          var nameofassembly = reader.ReadValueAsAttribute<string>(SerializationNamespace, "asm", (string)null);
          // When no type attribute is present, as happens when a null value was written, Value
          // stays null.
          if (name != null)
          {
            // Only the simple assembly name is used for loading.
            var assemblyName = new AssemblyName(nameofassembly);
            try
            {
              var type = Assembly.Load(assemblyName.Name).GetType(name, true);
              // A stored type that is not assignable to T is rejected before any instance is
              // created.
              if (!typeof(T).IsAssignableFrom(type))
                throw new InvalidCastException(String.Format("type {0} is not assignable to {1}", type.FullName, typeof(T).FullName));
              Value = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
              // Load, type lookup, cast and construction failures are all wrapped with the type
              // and assembly names.
              throw new ApplicationException(String.Format("exception during reading of {0} from assembly {1}", name, assemblyName.Name), e);
            }
            if (typeof(IRalrovoSerializable).IsAssignableFrom(Value.GetType()))
              ((IRalrovoSerializable)Value).ReadFrom(reader);
            ReadProperties(reader, Value);
          }
        }
      }

      public Guid TypeId
      {
        get { throw new NotImplementedException(); }
      }

      public void WriteTo(IWriter writer)
      {
        if (typeof(T).IsPrimitive || typeof(T) == typeof(Uri) || typeof(T) == typeof(Guid) || typeof(T) == typeof(DateTime) || typeof(T) == typeof(TimeSpan) || typeof(T) == typeof(string) || typeof(T).IsEnum || (typeof(T).IsValueType && !typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T))))
        {
          // A null value writes nothing, so the reader later sees default(T).
          if (Value != null)
          {
            writer.WriteValueAsAttribute<T>(SerializationNamespace, "value", (T)Value);
          }
        }
        else if (typeof(T).IsSealed)
        {
          if (Value != null)
          {
            // Because T is sealed, the runtime type equals T, so testing T here is enough.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
              ((IRalrovoSerializable)Value).WriteTo(writer);
            WriteProperties(writer, Value);
          }
        }
        else
        {
          if (Value != null)
          {
            // Runtime type information is written before the content, because ReadFrom needs it to
            // create the instance first.
            writer.WriteValueAsAttribute<string>(SerializationNamespace, "type", Value.GetType().FullName);
            writer.WriteValueAsAttribute<string>(SerializationNamespace, "asm", new AssemblyName(Value.GetType().Assembly.FullName).Name);
            if (typeof(IRalrovoSerializable).IsAssignableFrom(Value.GetType()))
              ((IRalrovoSerializable)Value).WriteTo(writer);
            WriteProperties(writer, Value);
          }
        }
      }
    }

    /// <summary>
    /// Reads the element as T? so a missing element can be told apart from a stored value. A null
    /// result gives an absent ReadResult.
    /// </summary>
    internal static ValueReadAction<T> MakeValueValueReader<T>() where T : struct
    {
      return (reader, elementname) =>
      {
        var v = reader.ReadValueAsElement<T?>(SerializationNamespace, elementname, null);
        if (!v.HasValue)
          return new ReadResult<T>();
        else
          return new ReadResult<T>(v.Value);
      };
    }

    /// <summary>
    /// Used when T is itself a Nullable&lt;&gt; type, where a null read is treated as absent.
    /// </summary>
    internal static ValueReadAction<T> MakeNullableValueValueReader<T>()
    {
      return (reader, elementname) =>
      {
        var v = reader.ReadValueAsElement<T>(SerializationNamespace, elementname, default(T));
        if (v == null)
          return new ReadResult<T>();
        else
          return new ReadResult<T>(v);
      };
    }

    /// <summary>
    /// Builds a J array from an item list. Item 0 is the placeholder that MakeSeqValueWriter writes
    /// first, so it is skipped. For example, three stored values give four items, so d.Count is 4
    /// and the array of length 3 is filled from d[1] to d[3].
    /// </summary>
    internal static ValueReadAction<T> MakeSeqValueReader<T, J>() where T : IEnumerable<J>
    {
      return (reader, elementname) =>
      {
        var d = reader.ReadListOfObjects<CompositeValue<J>>(SerializationNamespace, elementname, "item");
        // A missing or empty list is absent. A list holding only the placeholder yields an empty
        // array that is present.
        if (d == null || d.Count == 0)
          return new ReadResult<T>();
        else
        {
          // Only arrays and IEnumerable<J> targets are built here; any other target type throws.
          if (typeof(T).IsArray || typeof(T).GetGenericTypeDefinition() == typeof(IEnumerable<>))
          {
            IList list = Array.CreateInstance(typeof(J), d.Count - 1);
            for (int i = 1; i < d.Count; i++)
            {
              list[i - 1] = d[i].Value;
            }
            return new ReadResult<T>((T)(object)list);
          }
          throw new NotImplementedException("if you need to instantiate type which implements an different interface or some concrete type add handling here");
        }
      };
    }

    /// <summary>
    /// A placeholder CompositeValue with null Value is written before the items, so even an empty
    /// sequence writes one item. That lets the reader tell an empty sequence from a missing one.
    /// </summary>
    internal static ValueWriteAction<T> MakeSeqValueWriter<T, J>() where T : IEnumerable<J>
    {
      return (writer, elementname, propvalue) =>
      {
        var values = from x in ((IEnumerable<J>)propvalue) select new CompositeValue<J>(x);
        writer.WriteListOfObjects<CompositeValue<J>>(SerializationNamespace, elementname, "item", new[] { new CompositeValue<J>() }.Concat(values));
      };
    }

    /// <summary>
    /// Dictionary&lt;J,K&gt; is created directly. Any other T needs a public parameterless
    /// constructor and must implement IDictionary&lt;J,K&gt;.
    /// </summary>
    internal static ValueReadAction<T> MakeDictValueReader<T, J, K>() where T : IDictionary<J, K>
    {
      return (reader, elementname) =>
      {
        var d = reader.ReadListOfObjects<KeyValueWrapper<J, K>>(SerializationNamespace, elementname, "keyvaluepair");
        if (d == null || d.Count == 0)
          return new ReadResult<T>();
        else
        {
          IDictionary<J, K> insert;
          if (typeof(T).Equals(typeof(Dictionary<J, K>)))
            insert = new Dictionary<J, K>();
          else
            insert = Activator.CreateInstance(typeof(T)) as IDictionary<J, K>;
          if (insert != null)
          {
            for (int i = 0; i < d.Count; i++)
            {
              // Entries with a null Key, including wrappers whose parts were missing, are skipped.
              // A duplicate key makes Add throw.
              if (d[i].Key != null)
                insert.Add(d[i].Key,d[i].Value);
            }
            return new ReadResult<T>((T)insert);
          }
          throw new NotImplementedException("if you need to instantiate type which implements an different interface or some concrete type add handling here");
        }
      };
    }

    internal static ValueWriteAction<T> MakeDictValueWriter<T, J, K>() where T : IDictionary<J, K>
    {
      return (writer, elementname, propvalue) =>
      {
        // Each entry becomes a KeyValueWrapper, which is written as a "keyvaluepair" item.
        var values = from x in ((IEnumerable<KeyValuePair<J, K>>)propvalue) select new KeyValueWrapper<J, K>() { Key = x.Key, Value = x.Value };
        writer.WriteListOfObjects<KeyValueWrapper<J, K>>(SerializationNamespace, elementname, "keyvaluepair", values);
      };
    }

    /// <summary>
    /// Chooses how a T value is read. The branch order follows MakeValueWriter so each type is read
    /// in the shape it was written. Results are cached per type by ReadObject&lt;T&gt;.
    /// </summary>
    internal static ValueReadAction<T> MakeValueReader<T>()
    {
      ValueReadAction<T> reader = null;

      // IRalrovoSerializable is checked first, so serializable structs go through CompositeValue
      // instead of being written as plain values.
      if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
      {
        reader = (rdr, elementname) => new ReadResult<T>(rdr.ReadObject<CompositeValue<T>>(SerializationNamespace, elementname));
      }
      else if (typeof(T).IsValueType)
      {
        // Nullable<> types go to MakeNullableValueValueReader and other structs to
        // MakeValueValueReader. Both are reached by reflection because MakeValueValueReader's
        // struct constraint cannot be met from an unconstrained T.
        if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Nullable<>))
          reader = (ValueReadAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeNullableValueValueReader" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T)).Invoke(null, new object[] { });
        else
          reader = (ValueReadAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeValueValueReader" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T)).Invoke(null, new object[] { });
      }
      else if (typeof(T) == typeof(string))
      {
        reader = (rdr, elementname) =>
        {
          // The CompositeValue read serves as a presence check. If it is found, the string is read
          // from the same element as a plain value, and a null result counts as absent.
          var comp = rdr.ReadObject<CompositeValue<T>>(SerializationNamespace, elementname);
          if (comp == null)
            return new ReadResult<T>();
          else
          {
            var reval = rdr.ReadValueAsElement<T>(SerializationNamespace, elementname, default(T));
            return new ReadResult<T>(reval, default(T));
          }
        };
      }
      else if (typeof(T).IsArray)
      {
        // For arrays, the element type becomes J.
        reader = (ValueReadAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeSeqValueReader" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T), typeof(T).GetElementType()).Invoke(null, new object[] { });
      }
      else if (typeof(IDictionary).IsAssignableFrom(typeof(T)))
      {
        // The IDictionary test comes before the IEnumerable test because dictionaries are also
        // enumerable. Key and value types are T's first two generic arguments, so T must be
        // generic with those arguments first.
        reader = (ValueReadAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeDictValueReader" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T), typeof(T).GetGenericArguments()[0], typeof(T).GetGenericArguments()[1]).Invoke(null, new object[] { });
      }
      else if (typeof(IEnumerable<object>).IsAssignableFrom(typeof(T)) || typeof(IEnumerable).IsAssignableFrom(typeof(T)))
      {
        // Other enumerables use T's first generic argument as the item type. For example,
        // List<int> gives J = int.
        reader = (ValueReadAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeSeqValueReader" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T), typeof(T).GetGenericArguments()[0]).Invoke(null, new object[] { });
      }
      else
      {
        // Any other reference type is read polymorphically through the type and asm attributes of
        // CompositeValue.
        reader = (rdr, elementname) => new ReadResult<T>(rdr.ReadObject<CompositeValue<T>>(SerializationNamespace, elementname));
      }
      return reader;
    }

    internal static ValueWriteAction<T> MakeValueWriter<T>()
    {
      ValueWriteAction<T> writer = null;
      // Same order as MakeValueReader, so serializable structs are wrapped in CompositeValue
      // rather than written as plain elements.
      if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
      {
        writer = (wrt, elementname, propvalue) =>
        {
          var v = new CompositeValue<T>(propvalue);
          wrt.WriteObject(SerializationNamespace, elementname, v);
        };
      }
      else if (typeof(T).IsValueType || typeof(T) == typeof(string))
      {
        // Value types and strings are written as element text.
        writer = (wrt, elementname, propvalue) =>
        {
          wrt.WriteValueAsElement<T>(SerializationNamespace, elementname, propvalue);
        };
      }
      else if (typeof(T).IsArray)
      {
        // Arrays and other enumerables share MakeSeqValueWriter, with the element type or first
        // generic argument as J.
        writer = (ValueWriteAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeSeqValueWriter" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T), typeof(T).GetElementType()).Invoke(null, new object[] { });
      }
      else if (typeof(IDictionary).IsAssignableFrom(typeof(T)))
      {
        // Key and value types are taken from T's first two generic arguments, mirroring
        // MakeDictValueReader.
        writer = (ValueWriteAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeDictValueWriter" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T), typeof(T).GetGenericArguments()[0], typeof(T).GetGenericArguments()[1]).Invoke(null, new object[] { });
      }
      else if (typeof(IEnumerable<object>).IsAssignableFrom(typeof(T)) || typeof(IEnumerable).IsAssignableFrom(typeof(T)))
      {
        writer = (ValueWriteAction<T>)typeof(PropertySerializer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.Name == "MakeSeqValueWriter" && x.IsGenericMethod).First().MakeGenericMethod(typeof(T), typeof(T).GetGenericArguments()[0]).Invoke(null, new object[] { });
      }
      else
      {
        // The fallback writes type and assembly attributes so the runtime type can be recreated on
        // read.
        writer = (wrt, elementname, propvalue) =>
        {
          var v = new CompositeValue<T>(propvalue);
          wrt.WriteObject(SerializationNamespace, elementname, v);
        };
      }
      return writer;
    }
    #endregion writers

    #region readers

    /// <summary>
    /// Reads one property into source. Instances are built by MakeReader and cached per resolved
    /// property.
    /// </summary>
    internal delegate void ReadAction(IReader rdr, object source);

    internal static ReadAction MakeReader<T>(PropertyDefinitionBase<T> property)
    {
      ReadAction reader = null;
      // The inner value reader is built once and captured, mirroring MakeWriter.
      var innerReader = MakeValueReader<T>();
      if (property is SimplePropertyDefinition<T>)
      {
        reader = (rdr, src) =>
        {
          // The property is set only when its element was present, so absent elements keep the
          // object's current value.
          var v = innerReader(rdr, property.ShortName);
          if (v.Present)
            property.Set(src, v.Value);
        };
      }
      else if (property is AggregablePropertyDefinition<T>)
      {
        reader = (rdr, src) =>
        {
          var p = property as AggregablePropertyDefinition<T>;
          var pro = GetCurrentPropertyDictionary();
          if (pro == null)
          {
            // The names probed come from GetPropertyDictionaryMap, so a dictionary must be
            // registered there before reading for its value to be applied.
            foreach (var pd in GetPropertyDictionaryMap().Values)
            {
              var v = innerReader(rdr, property.ShortName + "_" + pd.InternalId);
              if (v.Present)
                p.SetValueTo(src, pd, v.Value);
            }
          }
          else
          {
            // With a current dictionary set, only that dictionary's suffixed element is read.
            var v = innerReader(rdr, property.ShortName + "_" + pro.InternalId);
            if (v.Present)
              p.SetValueTo(src, pro, v.Value);
          }
        };
      }
      else
      {
        // Unsupported property kinds fail when the reader is built, as in MakeWriter.
        throw new ApplicationException();
      }
      return reader;
    }
    #endregion readers

    #region initializing
    /// <summary>
    /// Cleanups this instance.
    /// </summary>
    public static void Cleanup()
    {
      // Frees the current-dictionary slot and the dictionary map slot. The Initialize counter is
      // left untouched.
      CallContext.FreeNamedDataSlot("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer");
      CallContext.FreeNamedDataSlot("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.Dictionaries");
    }

    /// <summary>
    /// Initializes the specified initializer.
    /// </summary>
    /// <param name="initializer">The initializer.</param>
    public static void Initialize(Action initializer)
    {
      // The counter is null outside any Initialize/Finish pair. The first call sets it to 0 and
      // runs initializer, and nested calls only increment it. For example, two Initialize calls
      // leave it at 1; the first Finish lowers it to 0, and the second runs finish and frees the
      // slot.
      var cnt = (int?)CallContext.GetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.initcnt");
      if (cnt == null)
      {
        CallContext.SetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.initcnt", 0);
        initializer();
      }
      else
        CallContext.SetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.initcnt", cnt.Value + 1);
    }

    /// <summary>
    /// initializing is done
    /// </summary>
    /// <param name="finish">The finish.</param>
    public static void Finish(Action finish)
    {
      var cnt = (int?)CallContext.GetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.initcnt");
      // Calling Finish without a matching Initialize throws.
      if (cnt == null)
        throw new ApplicationException("finish has to be called the same number of times as the Initialize was");
      if (cnt == 0)
      {
        finish();
        CallContext.FreeNamedDataSlot("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.initcnt");
      }
      else
        CallContext.SetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.initcnt", cnt.Value - 1);
    }

    /// <summary>
    /// Gets the property dictionary map.
    /// </summary>
    public static Dictionary<string, PropertyDictionary> GetPropertyDictionaryMap()
    {
      // The map is created on first request and stored in the call context, so later calls in the
      // same context get the same instance.
      Dictionary<string, PropertyDictionary> currentDict = (Dictionary<string, PropertyDictionary>)CallContext.GetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.Dictionaries");
      if (currentDict == null)
      {
        currentDict = new Dictionary<string, PropertyDictionary>();
        CallContext.SetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer.Dictionaries", currentDict);
      }
      return currentDict;
    }

    private static PropertyDictionary GetCurrentPropertyDictionary()
    {
      // Returns null when no dictionary is set, which makes aggregable readers and writers handle
      // every dictionary instead of one.
      return (PropertyDictionary)CallContext.GetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer");
    }

    private static void SetCurrentPropertyDictionary(PropertyDictionary dict)
    {
      // Passing null frees the slot, which returns GetCurrentPropertyDictionary to null.
      if (dict == null)
        CallContext.FreeNamedDataSlot("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer");
      else
        CallContext.SetData("RALROVO.SharkPLC.IDE.Infrastructure.Solution.PropertySerializer", dict);
    }

    #endregion initializing

    #region members
    private const string SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

    /// <summary>
    /// The definition manager is captured once, when this class is initialized.
    /// </summary>
    private static DefinitionManager m_Definition = DefinitionManager.Current;

    /// <summary>
    /// Keyed by resolved property objects and filled by WriteProperty and ReadProperty under a lock
    /// on the dictionary itself.
    /// </summary>
    private static Dictionary<object, WriteAction> WritersCache = new Dictionary<object, WriteAction>();
    private static Dictionary<object, ReadAction> ReadersCache = new Dictionary<object, ReadAction>();

    /// <summary>
    /// Keyed by value type. These hold ValueWriteAction&lt;T&gt; and ValueReadAction&lt;T&gt;
    /// delegates stored as Delegate and cast back by type.
    /// </summary>
    private static Dictionary<Type, Delegate> ValueWritersCache = new Dictionary<Type, Delegate>();
    private static Dictionary<Type, Delegate> ValueReadersCache = new Dictionary<Type, Delegate>();
    /// <summary>
    /// Keyed by definition object, holding the filtered property arrays built by
    /// GetPropertiesFromCache.
    /// </summary>
    private static WeakDictionary<object, PropertyDefinitionBase[]> m_Cache = new WeakDictionary<object, PropertyDefinitionBase[]>();
    #endregion members

  }
}
