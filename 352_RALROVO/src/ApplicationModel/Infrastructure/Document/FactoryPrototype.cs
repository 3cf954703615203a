/*
 * Describes an object to be built: a type, a type id or both, a list of property setters, and a
 * list of nested prototypes for children. A prototype is made either from an explicit argument
 * list or by capturing an existing object's exportable, non-default property values and, for a
 * TreeModel, its children. Instantiate hands the prototype to Factory.Current.Create. The
 * IRalrovoSerializable members write and read it as attributes plus property and subitem lists.
 * FactoryPrototypeSetter pairs one property with its value and turns some values into nested
 * prototypes so that they serialize the same way.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using RALROVO.ApplicationModel.Data;

namespace RALROVO.ApplicationModel.Infrastructure.Document {
    public class FactoryPrototype : IRalrovoSerializable {
        public string ItemId;
        internal Type PersistentTypeId;
        internal Type ItemTypeId;
        public IList<FactoryPrototypeSetter> Values { get; private set; }
        public IList<FactoryPrototype> Subitems { get; private set; }

        public FactoryPrototype() { }

        private FactoryPrototype(Type typename, string itemName, params object[] subitems) {
            // When an id is given, the type is not persisted, so WriteTo records only the id and
            // ReadFrom later leaves ItemTypeId null.
            PersistentTypeId = null;
            ItemId = itemName;
            ItemTypeId = typename;
            ProcessSubitems(subitems);
        }
        private FactoryPrototype(Type typename, params object[] subitems) {
            PersistentTypeId = typename;
            ItemTypeId = typename;
            ProcessSubitems(subitems);
        }

        private FactoryPrototype(object source) {
            // Objects typed by id are recorded by their id and all others persist their runtime
            // type, while ItemTypeId always holds the runtime type.
            if(source is ITypedById) {
                ItemId = ((ITypedById)source).TypeId;
            }
            else {
                PersistentTypeId = source.GetType();
            }
            ItemTypeId = source.GetType();
            // Only values that can be copied and written back and that differ from the default are
            // captured, so an object left at its defaults yields an empty Values list.
            var properties = (from x in DefinitionManager.Current.Properties
                              where x.IsCopyable
                              && !x.IsReadonly
                              && x.IsDefinedFor(source)
                              && !MetadataBaseProperties.DontExportProperty.Get(x)
                              && !x.HasDefaultValue(source)
                              select new FactoryPrototypeSetter(x, x.Get(source))).Cast<Object>();

            if(source is TreeModel) {
                // Children are captured recursively through this same constructor and become
                // nested prototypes in Subitems.
                properties = properties.Concat(((TreeModel)source).Children.Select(x => new FactoryPrototype(x)));
            }

            ProcessSubitems(properties.ToArray());
        }

        public static FactoryPrototype Create(object item) {
            return new FactoryPrototype(item);
        }
        public static FactoryPrototype Create(string typeid, params object[] subitems) {
            return new FactoryPrototype(Factory.Current.GetTypeFromId(typeid),typeid, subitems);
        }
        public static FactoryPrototype Create(Type type,string typeid,params object[] subitems) {
            return new FactoryPrototype(type, typeid, subitems);
        }
        public static FactoryPrototype Create(Type type, params object[] subitems) {
            return new FactoryPrototype(type, subitems);
        }

        public T Instantiate<T>(Action<Object> initialize = null, Action<Object> finish = null) {
            return (T)(Factory.Current.Create(this, initialize, finish));
        }

        /// <summary>
        /// Arguments are read left to right: a setter or a prototype takes one slot, while a
        /// property takes two because the next argument is its value. For example, [propA, 5,
        /// child] gives Values [propA = 5] and Subitems [child]. A property in the last slot reads
        /// past the end of the array. A Delegate value, or any other kind of argument, throws
        /// NotSupportedException.
        /// </summary>
        private void ProcessSubitems(object[] subitems) {
            Values = new List<FactoryPrototypeSetter>();
            Subitems = new List<FactoryPrototype>();
            for(var i = 0; i < subitems.Length; ++i) {
                var item = subitems[i];
                if(item is FactoryPrototypeSetter) {
                    Values.Add(item as FactoryPrototypeSetter);
                    continue;
                }
                if(item is PropertyDefinitionBase) {
                    var value = subitems[i + 1];
                    if(value is Delegate) {
                        throw new NotSupportedException();
                    }
                    Values.Add(new FactoryPrototypeSetter((PropertyDefinitionBase)item, value));
                    ++i;
                    continue;
                }

                if(item is FactoryPrototype) {
                    Subitems.Add((FactoryPrototype)item);
                    continue;
                }

                throw new NotSupportedException();
            }
        }

        string IRalrovoSerializable.DefaultName { get { return "task"; } }
        void IRalrovoSerializable.ReadFrom(IReader reader) {
            ItemId = reader.ReadValueAsAttribute("def", "item", String.Empty);
            // An empty item attribute becomes null, which matches WriteTo, since it omits the
            // attribute for a null or empty id.
            ItemId = String.IsNullOrEmpty(ItemId) ? null : ItemId.InternSafe();
            PersistentTypeId = null;
            // A type name that cannot be resolved, or whose resolution throws, leaves
            // PersistentTypeId null instead of failing the read.
            try {
                var typename = reader.ReadValueAsAttribute("def", "type", String.Empty);
                if(!String.IsNullOrEmpty(typename)) {
                    PersistentTypeId = Type.GetType(typename.GetNameWithAssemblyName());
                }
            }
            catch { }
            // ItemTypeId may still be null here; when this prototype is a property value,
            // FactoryPrototypeSetter.ReadFrom fills it from the property's value type.
            ItemTypeId = PersistentTypeId;

            // Lists read from storage are read-only, unlike the mutable lists that ProcessSubitems
            // builds.
            Values = reader.ReadListOfObjects<FactoryPrototypeSetter>("def", "properties").ToList().AsReadOnly();
            Subitems = reader.ReadListOfObjects<FactoryPrototype>("def", "subitems").ToList().AsReadOnly();
        }

        Guid IRalrovoSerializable.TypeId { get { throw new NotSupportedException(); } }
        void IRalrovoSerializable.WriteTo(IWriter writer) {
            if(!String.IsNullOrEmpty(ItemId)) {
                writer.WriteValueAsAttribute("def", "item", ItemId);
            }
            if(PersistentTypeId!=null) {
                writer.WriteValueAsAttribute("def","type", PersistentTypeId.NameWithAssemblyName());
            }
            writer.WriteListOfObjects("def", "properties", Values);
            writer.WriteListOfObjects("def", "subitems", Subitems);
        }
    }
    public class FactoryPrototypeSetter : IRalrovoSerializable {
        private static readonly DefinitionManager m_DefMan = DefinitionManager.Current;
        public PropertyDefinitionBase Property;
        public object Value;

        public FactoryPrototypeSetter() { }

        public FactoryPrototypeSetter(PropertyDefinitionBase prop, object value) {
            Property = prop;
            Value = value;
            // Values typed by id, and Parameters values on properties not flagged
            // ExportThroughInstanceProperty, are stored as nested prototypes, so they are written
            // as a factory element instead of a plain value.
            if(value is ITypedById || (value is Parameters && !MetadataBaseProperties.ExportThroughInstanceProperty.Get(prop)))
                Value = FactoryPrototype.Create(value);
        }

        string IRalrovoSerializable.DefaultName { get { return "property"; } }
        void IRalrovoSerializable.ReadFrom(IReader reader) {
            var name = reader.ReadValueAsAttribute("def", "name", string.Empty);
            Property = m_DefMan.Properties.FirstOrDefault(x => x.Name == name);
            string message;
            // An unknown property name does not stop the read: a TemporaryPropertyDefinition with
            // that name, whose getter and setter throw the ApplicationException, is kept, and
            // Value is left unread.
            if(Property == null) {
                message = SH.Format("Property {0} is not defined and the prototype is not valid", name);
                var exception = new ApplicationException(message);
                Property = new TemporaryPropertyDefinition<object, object>(
                  name,
                  t => { throw exception; },
                  (t, v) => { throw exception; }
                );
                return;
            }
            Value = reader.ReadObject<FactoryPrototype>("def", "factory");
            // The value type is the first generic argument of the property's runtime type, so this
            // code expects property definitions to be generic.
            var valueType = Property.GetType().GetGenericArguments()[0];
            if(Value == null) {
                Value = PropertySerializer.ReadObject(reader, valueType, "value");
                return;
            }
            else {
                var factory = (FactoryPrototype)Value;
                // NOTE: support for legacy FactoryPrototype.Create format; it'll be read as FactoryPrototype before
                // the actual property type is known
                if(factory.ItemTypeId == null)
                    factory.ItemTypeId = valueType;
            }
        }

        Guid IRalrovoSerializable.TypeId { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Mirrors ReadFrom: a nested prototype is written under factory, and any other value is
        /// written under value through PropertySerializer.
        /// </summary>
        void IRalrovoSerializable.WriteTo(IWriter writer) {
            writer.WriteValueAsAttribute("def", "name", Property.Name);
            if(Value is FactoryPrototype) {
                writer.WriteObject("def", "factory", (FactoryPrototype)Value);
                return;
            }
            PropertySerializer.WriteObject(writer, Value, "value");
        }
    }
}
