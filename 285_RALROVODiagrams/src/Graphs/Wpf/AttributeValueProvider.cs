/*
 * Base for objects that expose one named entry of a CustomAttributesWrapper and supply WPF
 * elements to show and edit it. AttributeValue looks Key up in Source. Two providers are equal
 * when they have the same concrete type and equal keys, which agrees with the hash code being
 * taken from the key alone.
 */
using System;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf {
    public abstract class AttributeValueProvider : ICloneable {
        private CustomAttributesWrapper m_source;
        private string m_key;

        #region Methods

        public abstract UIElement GetVisual();
        public abstract UIElement GetDialog();

        #endregion

        #region Properties

        /// <summary>
        /// Null, the default for string, when Source is unset or lacks Key; otherwise the value
        /// stored under Key.
        /// </summary>
        public string AttributeValue {
            get {
                var res = default(string);
                if (Source != null && Source.ContainsKey(Key))
                    res = Source[Key];
                return res;
            }
        }

        public string Key {
            get { return m_key; }
            private set { m_key = value; }
        }

        public CustomAttributesWrapper Source {
            get { return m_source; }
            internal set { m_source = value; }
        }

        #endregion
        #region Equality stuff
        public override bool Equals(object obj) {
            var res = false;

            if (obj is AttributeValueProvider) {
                var provider = (AttributeValueProvider)obj;
                if (ReferenceEquals(this, obj)) {
                    res = true;
                } else if (provider != null && (provider.GetType() == GetType() && provider.Key.Equals(Key))) {
                    res = true;
                }
            }

            return res;
        }

        public sealed override int GetHashCode() {
            return Key.GetHashCode();
        }
        #endregion

        protected AttributeValueProvider(string key) {
            Key = key;
        }


        public virtual object Clone() {
            // Shallow copy: the clone keeps the same Key and refers to the same Source wrapper
            // object.
            return MemberwiseClone();
        }
    }
}
