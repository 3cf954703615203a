/*
 * Memoizes property reads for the lifetime of one activity context, keyed by the pair of property
 * definition and target object. GetRetrieve looks up the pair. On a miss it calls the property's
 * Get and stores the result. On a hit it returns the stored value and increments a hit counter.
 * Current finds the first instance among the active contexts, and disposal empties and drops the
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class PropertyValueCacheContext : ActivityContextBase
    {
        /// <summary>
        /// Returns null when no cache context is among the current activity contexts, so callers
        /// must handle its absence.
        /// </summary>
        public static PropertyValueCacheContext Current => ActivityContext.Current.OfType<PropertyValueCacheContext>().FirstOrDefault();

        public PropertyValueCacheContext()
        {
            // The dictionary is presized to 10000 entries to avoid repeated resizing when many
            // reads are cached.
            this.m_ValueCache = new Dictionary<PropKey, object>(10000);
        }

        public override bool ExtendsLifetime => false;

        private Dictionary<PropKey, object> m_ValueCache;

        /// <summary>
        /// Counts cache hits only. Misses do not change it.
        /// </summary>
        private int m_UsefulnessCounter;

        /// <summary>
        /// A key matches another only when both the property and the target compare equal with ==.
        /// The hash is the XOR of their hash codes, computed once in the constructor.
        /// </summary>
        private class PropKey
        {
            public PropKey(object target, PropertyDefinitionBase prop)
            {
                this.m_Prop = prop;
                this.m_Target = target;
                // A null target or property throws here, so such reads cannot be cached.
                this.m_Hash = (prop.GetHashCode() ^ target.GetHashCode());
            }

            public override int GetHashCode()
            {
                return this.m_Hash;
            }

            public override bool Equals(object obj)
            {
                if (obj == this)
                {
                    return true;
                }
                PropertyValueCacheContext.PropKey propKey = obj as PropertyValueCacheContext.PropKey;
                return propKey != null && propKey.m_Prop == this.m_Prop && propKey.m_Target == this.m_Target;
            }

            private readonly PropertyDefinitionBase m_Prop;

            private readonly object m_Target;

            private readonly int m_Hash;
        }

        public object GetRetrieve(PropertyDefinitionBase prop, object target)
        {
            PropertyValueCacheContext.PropKey key = new PropertyValueCacheContext.PropKey(target, prop);
            object obj;
            // A null result from Get is stored like any other value, so later reads of that pair
            // return null from the cache without calling Get again.
            if (!this.m_ValueCache.TryGetValue(key, out obj))
            {
                this.m_ValueCache.Add(key, obj = prop.Get(target));
            }
            else
            {
                this.m_UsefulnessCounter++;
            }
            return obj;
        }

        public T GetRetrieve<T>(PropertyDefinitionBase<T> prop, object target)
        {
            // The stored object is cast back to T. A cached null with a value-type T throws at
            // this cast.
            return (T)this.GetRetrieve((PropertyDefinitionBase)prop, target);
        }

        protected override void DisposeCore()
        {
            this.m_ValueCache.Clear();
            // After disposal the field is null, so any further GetRetrieve call on this instance
            // throws.
            this.m_ValueCache = null;
        }
    }
}
