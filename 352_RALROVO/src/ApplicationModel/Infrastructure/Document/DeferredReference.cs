/*
 * Holds an element that can be filled in after construction and reports changes to both Element
 * and IsResolved through PropertyChanged. Subclasses set Element, supply Id and Clone, and
 * override the protected ReadFrom and WriteTo hooks. The explicit IRalrovoSerializable members
 * forward to those hooks. DeferredReferenceWeak stores the element as a WeakReferenceKey and
 * counts the reference as resolved only while its Target is non-null.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using System;
using System.ComponentModel;

namespace RALROVO.ApplicationModel.Infrastructure.Document {
    public abstract class DeferredReference<T> : INotifyPropertyChanged, IRalrovoSerializable, ICloneable, IIdentification, IDeferredReference {
        protected T m_Element;
        private PropertyChangedEventHandler m_Handler;
        public abstract object Clone();
        public abstract String Id { get; }

        public virtual T Element {
            get { return m_Element; }
            protected internal set {
                var old = m_Element;
                // IsResolved is raised whenever the stored element changes, even when one non-null
                // element replaces another and the resolved state stays true.
                DoPropertyChange(ref m_Element, "Element", value);
                if(!Equals(old, value))
                    RaisePropertyChanged("IsResolved");
            }
        }
        public virtual bool IsResolved {
            get { return Element != null; }
            protected internal set { }
        }
        private static Factory m_Factory = Factory.Current;

        public DeferredReference() {
        }

        string IRalrovoSerializable.DefaultName { get { return "parameters"; } }
        void IRalrovoSerializable.ReadFrom(IReader reader) {
            ReadFrom(reader);
        }
        Guid IRalrovoSerializable.TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
        void IRalrovoSerializable.WriteTo(IWriter writer) {
            WriteTo(writer);
        }

        protected virtual void ReadFrom(IReader reader) { }
        protected virtual void WriteTo(IWriter writer) { }
        protected virtual void OnPropertyChanged(string propertyName) { }
        protected void DoPropertyChange<V>(ref V valHolder, string propertyName, V newvalue) {
            // When the current value is null, the code always assigns and raises, even if the new
            // value is also null.
            if((typeof(V).IsPrimitive && !valHolder.Equals(newvalue)) || (Equals(valHolder, null) || !valHolder.Equals(newvalue))) {
                valHolder = newvalue;
                RaisePropertyChanged(propertyName);
            }
        }
        protected internal void RaisePropertyChanged(string propertyName) {
            // Copying the delegate first keeps the null check and the invoke on the same value;
            // the OnPropertyChanged hook runs only after external subscribers.
            var e = m_Handler;
            if(e != null)
                e(this, new PropertyChangedEventArgs(propertyName));
            OnPropertyChanged(propertyName);
        }
        public event PropertyChangedEventHandler PropertyChanged { add { m_Handler += value; } remove { m_Handler -= value; } }

        /// <summary>
        /// Reads the base Element, so for DeferredReferenceWeak this returns the WeakReferenceKey
        /// rather than its target, because the derived Element hides the base one instead of
        /// overriding it.
        /// </summary>
        object IDeferredReference.Element { get { return Element; } }
        bool IDeferredReference.IsResolved { get { return IsResolved; } }
    }

    public abstract class DeferredReferenceWeak<T> : DeferredReference<WeakReferenceKey<T>> where T : class {
        public virtual T Element {
            get { return base.Element.Target; }
            protected internal set { base.Element = value.AsWeakKey(); }
        }
        public override bool IsResolved {
            get { return Element != null; }
            protected internal set { }
        }
        public WeakReferenceKey<T> ElementWeakKey {
            get { return base.Element; }
            protected internal set { base.Element = value; }
        }
    }
}
