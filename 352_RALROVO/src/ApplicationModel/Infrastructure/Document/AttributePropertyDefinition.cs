/*
 * Keeps a hidden attribute value for each target and property, together with metadata owned by the
 * handlers, and runs caller-supplied handlers around every change. Set looks up the previous tuple
 * and lets OnSetHandler turn the old metadata into new metadata. It then stores or clears the
 * tuple and calls AfterSetHandler with the stored result. SourceOverrideAttribute uses the
 * metadata slot to hold a PropertyChanged subscription on the attribute value, so each later Set
 * disposes the previous subscription before making a new one.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using System;
using System.ComponentModel;

namespace RALROVO.ApplicationModel.Infrastructure.Document {
    public class AttributePropertyDefinition {
        public static readonly AttributePropertyDefinition<object, IDisposable> SourceOverrideAttribute = new AttributePropertyDefinition<object, IDisposable>(
            "SourceOverride",
            (property, target, oldValue, newValue, meta) => {
                // Disposes the subscription made by the previous Set; setting meta to null stops
                // that disposed object from being stored again when the new value cannot be
                // observed.
                meta?.Dispose();
                meta = null;
                // The handler captures only this WeakReferenceKey, not target itself, and skips
                // the refresh once Target comes back null.
                var wtarget = new WeakReferenceKey<object>(target);

                if (newValue.HasValue && newValue.Value is INotifyPropertyChanged) {
                    meta = (newValue.Value as INotifyPropertyChanged).AddPropertyChangedHandler(sender => {
                        var t = wtarget.Target;
                        if (t != null)
                            property.Refresh(t);
                    }, property.Name);
                }
                
                return meta;
            },
            (property, target, newValue, meta) => {
                property.Refresh(target);
            }
        );
    }

    public class AttributePropertyDefinition<T, Y> : AttributePropertyDefinition where T : class {
        public BeforeAttributeSet<T,Y> OnSetHandler {get;private set; }
        public AfterAttributeSet<T,Y> AfterSetHandler {  get; private set; }
        private readonly SimplePropertyDefinition<Tuple<Y, WeakReferenceKey<T>>> m_AttributeHolder;

        public AttributePropertyDefinition(string name, BeforeAttributeSet<T,Y> onset, AfterAttributeSet<T,Y> afterset) {
            OnSetHandler = onset;
            AfterSetHandler = afterset;
            // The holder is keyed by target and base property; its tuple carries the metadata in
            // Item1 and the attribute value in Item2.
            m_AttributeHolder = new SimplePropertyDefinition<Tuple<Y, WeakReferenceKey<T>>>("attribute_" + name, null, null, false, false, PropertyFlags.CategoryInternal);
        }

        public T Get(PropertyDefinitionBase property, object target) {
            var value = m_AttributeHolder.Get(new TupleKey(target, property.BaseProperty));
            return value == null ? null : value.Item2.Target;
        }
        public T Get(TupleKey key) {
            var value = m_AttributeHolder.Get(key);
            return value == null ? null : value.Item2.Target;
        }
        public void Set(PropertyDefinitionBase property, object target, T value) {
            Set(property, target, (object)value);
        }
        public void Set(PropertyDefinitionBase property, object target, object newvalue) {
            var key = PropertyKey.Create(target, property.BaseProperty);
            var oldtuple = m_AttributeHolder.Get(key);
            var meta = oldtuple == null ? default(Y) : oldtuple.Item1;
            var oldvalue = oldtuple == null ? Option.Create<T>() : Option.Create(oldtuple.Item2.Target);
            // Passing PropertyDefinitionBase.UnsetValue means removal: attrvalue has no value, the
            // holder entry is reset to unset, and both handlers see an empty option.
            var attrvalue = newvalue == PropertyDefinitionBase.UnsetValue ? Option.Create<T>() : Option.Create((T)newvalue);

            meta = OnSetHandler(property, target, oldvalue, attrvalue, meta);
            if (attrvalue.HasValue)
                m_AttributeHolder.Set(key, Tuple.Create(meta, new WeakReferenceKey<T>(attrvalue.Value)));
            else
                ((PropertyDefinitionBase)m_AttributeHolder).Set(key, PropertyDefinitionBase.UnsetValue);
            // Runs after the holder has been updated and receives the metadata that OnSetHandler
            // returned.
            AfterSetHandler(property, target, attrvalue, meta);
        }
    }
}
