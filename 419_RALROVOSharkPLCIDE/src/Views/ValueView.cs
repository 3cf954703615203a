/*
 * Exposes one property of any object as a bindable Value, either through a
 * PropertyDefinitionBase<T> or through a CLR property found by name. Reads and writes go to the
 * wrapped object. Value change notifications fire only when the wrapped object reports the
 * matching property name. ResolverCache compiles expression-tree delegates for CLR properties,
 * keyed by PropertyInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static class ValueView
    {
        public static IViewModel Create(object o, PropertyDefinitionBase property)
        {
            // T is picked at run time from property.PropertyValueType. Activator then needs a
            // constructor taking (object, PropertyDefinitionBase<T>), so property must really be a
            // PropertyDefinitionBase of that same type or construction fails.
            return Activator.CreateInstance(typeof(ValueView<>).MakeGenericType(property.PropertyValueType), o, property) as IViewModel;
        }
    }

    public class ValueView<T> : ModelViewModel<Object>
    {
        public PropertyDefinitionBase<T> Property { get; private set; }

        public T Value { get => Property.Get(WrappedItem); set => Property.Set(WrappedItem, value); }

        public IViewModel ValueEditor => SimplePropertyGrid.GenerateSingle(WrappedItem, WrappedItem, Property);

        public ValueView(Object target, PropertyDefinitionBase<T> property) : base(null, target)
        {
            Property = property;
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName == Property.Name)
            {
                RaisePropertyChanged(nameof(Value));
            }
        }
    }

    public class ValueViewClr<T> : ModelViewModel<Object>
    {
        public string ClrProperty { get; private set; }

        /// <summary>
        /// The compiled getter returns object, so the cast to T throws if T does not match the
        /// property's type. Writes go through the compiled setter, which converts back to the
        /// property type.
        /// </summary>
        public T Value { get => (T) m_Node.Getter(WrappedItem); set => m_Node.Setter(WrappedItem, value); }

        public ValueViewClr(Object target, string clrProperty): base(null, target)
        {
            ClrProperty = clrProperty;
            // The property is looked up on the runtime type of target, not on T, so it must exist
            // on the concrete object's type.
            m_Node = ResolverCache.GetCreate(target.GetType().GetProperty(clrProperty));
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName == ClrProperty)
            {
                RaisePropertyChanged(nameof(Value));
            }
        }

        private ResolverCache.SomeNode m_Node;
    }

    internal static class ResolverCache
    {
        private static Dictionary<System.Reflection.PropertyInfo, SomeNode> m_Cache = new Dictionary<System.Reflection.PropertyInfo, SomeNode>();

        public static SomeNode GetCreate(System.Reflection.PropertyInfo property)
        {
            // The lambda defers CreateNode, so compilation runs only when GetCreate invokes the
            // factory.
            return m_Cache.GetCreate(property, () => CreateNode(property));
        }

        private static SomeNode CreateNode(System.Reflection.PropertyInfo property)
        {
            var instance = System.Linq.Expressions.Expression.Parameter(typeof(object), "instance");
            var value = System.Linq.Expressions.Expression.Parameter(typeof(object), "value");
            var instance2 = System.Linq.Expressions.Expression.Convert(instance, property.DeclaringType);

            Func<object, object> getter;

            if (property.CanRead)
            {
                // Compiles instance => (object)((DeclaringType)instance).Property. The outer
                // Convert boxes value-type results; for example, an int 5 comes back as a boxed 5.
                getter = System.Linq.Expressions.Expression.Lambda<Func<object, object>>(
                    System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(instance2, property),
                        typeof(object)), instance).Compile();
            }
            else
            {
                // A write-only property still gets a getter, but it throws only when called, so
                // the node can be built either way.
                getter = x => throw new System.Exception($"'{property.Name}' can't be read from");
            }

            Action<object, object> setter;

            if (property.CanWrite)
            {
                // Compiles (instance, value) => ((DeclaringType)instance).Property =
                // (PropertyType)value, so a value of the wrong type fails at the cast inside the
                // delegate.
                setter = System.Linq.Expressions.Expression.Lambda<Action<object, object>>(
                    System.Linq.Expressions.Expression.Assign(
                        System.Linq.Expressions.Expression.Property(instance2, property),
                        System.Linq.Expressions.Expression.Convert(value, property.PropertyType)), instance, value
                ).Compile();
            }
            else
            {
                setter = (x, y) => throw new System.Exception($"'{property.Name}' can't be written into");
            }

            return new SomeNode() {Getter = getter, Setter = setter};
        }


        internal struct SomeNode
        {
            public Func<object, object> Getter;
            public Action<object, object> Setter;
        }
    }
}
