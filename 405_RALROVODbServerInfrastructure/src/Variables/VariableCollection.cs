namespace RALROVO.Db.Server.Infrastructure.Variables {
    using System.Xml;

    /// <summary>
    /// Holds variables in two indexes, by id and by a cache key built from user id and keys; every
    /// entry must sit in both, and Add, Set and Remove keep them paired.
    /// </summary>
    public class VariableCollection : IPersistentCollection<VariableId, Variable>, System.Collections.Generic.IEnumerable<CachedVariable>, System.Collections.Generic.IEnumerable<Variable> {
        private readonly NameCache m_KeyCache;
        private readonly System.Collections.Generic.Dictionary<string, string> m_ValueCache;

        private readonly System.Collections.Generic.Dictionary<VariableId, CachedVariable> m_Variables;
        private readonly System.Collections.Generic.Dictionary<string, CachedVariable> m_VariablesByCacheKey;

        public VariableCollection() {
            this.m_KeyCache = new NameCache();
            this.m_ValueCache = new System.Collections.Generic.Dictionary<string, string>();

            this.m_Variables = new System.Collections.Generic.Dictionary<VariableId, CachedVariable>();
            this.m_VariablesByCacheKey = new System.Collections.Generic.Dictionary<string, CachedVariable>();
        }

        public INameCache KeyCache {
            get { return this.m_KeyCache; }
        }

        /// <summary>
        /// Requires WriteLock.
        /// </summary>
        public string GetUnifiedKey_ReqWriteLock(string key) {
            return this.m_KeyCache.GetUniqueName_ReqWriteLock(key);
        }

        /// <summary>
        /// Requires WriteLock.
        /// </summary>
        public string GetUnifiedValue_ReqWriteLock(string value) {
            // This is a bit ugly - but this cache is effective!

            string cachedValue;

            // Equal strings are mapped to the first instance seen, so repeated values share one
            // object; the dictionary only grows and never drops entries.
            if (this.m_ValueCache.TryGetValue(value, out cachedValue)) {
                // We return the copy in the cache *if* it exists as an instance of string...
                // since an instance doesn't always reference the same string object, 
                // we can't simply pass the reference to the old string!
                return cachedValue;
            }
            else {
                // ...otherwise we add it to the cache and then return it (reference)!
                this.m_ValueCache.Add(value, value);
            }

            // A value not seen before becomes the shared instance itself.
            return value;
        }

        /// <summary>
        /// Requires WriteLock.
        /// </summary>
        public RALROVO.Db.Server.Shared.KeyValuePair[] RecreateUnifiedKeys_ReqWriteLock(RALROVO.Db.Server.Shared.KeyValuePair[] origKeys) {
            // Returns a new array in the same order; IsId is copied as is, and key and value
            // strings are replaced by their shared instances.
            var newKeys = new RALROVO.Db.Server.Shared.KeyValuePair[origKeys.Length];

            for (int i = 0; i < origKeys.Length; i++) {
                var origKey = origKeys[i];

                newKeys[i] = new Shared.KeyValuePair(
                    origKey.IsId,
                    this.GetUnifiedKey_ReqWriteLock(origKey.Key),
                    this.GetUnifiedValue_ReqWriteLock(origKey.Value)
                );
            }

            return newKeys;
        }

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // All four enumerators walk the id index, so any change to the collection during
            // enumeration makes the underlying Dictionary enumerator throw.
            return new VariablesEnumerator(this.m_KeyCache, this.m_Variables.Values);
        }

        System.Collections.Generic.IEnumerator<CachedVariable> System.Collections.Generic.IEnumerable<CachedVariable>.GetEnumerator() {
            return new VariablesEnumerator(this.m_KeyCache, this.m_Variables.Values);
        }

        System.Collections.Generic.IEnumerator<Variable> System.Collections.Generic.IEnumerable<Variable>.GetEnumerator() {
            return new VariablesEnumerator(this.m_KeyCache, this.m_Variables.Values);
        }

        System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<VariableId, Variable>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<VariableId, Variable>>.GetEnumerator() {
            return new VariablesEnumerator(this.m_KeyCache, this.m_Variables.Values);
        }

        private class VariablesEnumerator : System.Collections.Generic.IEnumerator<CachedVariable>, System.Collections.Generic.IEnumerator<Variable>, System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<VariableId, Variable>> {
            private readonly INameCache m_KeyCache;
            private readonly System.Collections.Generic.IEnumerator<CachedVariable> m_Enumerator;

            public VariablesEnumerator(INameCache keyCache, System.Collections.Generic.IEnumerable<CachedVariable> variables) {
                this.m_KeyCache = keyCache;

                this.m_Enumerator = variables.GetEnumerator();
            }

            #region IEnumerator implementation
            bool System.Collections.IEnumerator.MoveNext() {
                return this.m_Enumerator.MoveNext();
            }

            void System.Collections.IEnumerator.Reset() {
                this.m_Enumerator.Reset();
            }

            object System.Collections.IEnumerator.Current {
                get { return this.m_Enumerator.Current; }
            }
            #endregion

            #region IEnumerator<CachedVariable> implementation

            /// <summary>
            /// Note: Do *not* modify the Variable object. Clone it first! Doing so would cause trouble with synching.
            /// </summary>
            CachedVariable System.Collections.Generic.IEnumerator<CachedVariable>.Current {
                get { return this.m_Enumerator.Current; }
            }
            #endregion

            #region IEnumerator<Variable> Members

            /// <summary>
            /// Note: Do *not* modify the Variable object. Clone it first! Doing so would cause trouble with synching.
            /// </summary>
            Variable System.Collections.Generic.IEnumerator<Variable>.Current {
                get {
                    // CachedVariable entries with no Variable come back as null here.
                    if (this.m_Enumerator.Current.Variable != null) {
                        return this.m_Enumerator.Current.Variable;
                    }

                    return null;
                }
            }
            #endregion

            #region IEnumerator<KeyValuePair<VariableId, Variable>> Members

            /// <summary>
            /// Note: Do *not* modify the Variable object. Clone it first! Doing so would cause trouble with synching.
            /// </summary>
            public System.Collections.Generic.KeyValuePair<VariableId, Variable> Current {
                get {
                    // An entry with no Variable gives a pair of the default id and null, so
                    // callers must check the value.
                    if (this.m_Enumerator.Current.Variable != null) {
                        var v = this.m_Enumerator.Current.Variable;

                        return new System.Collections.Generic.KeyValuePair<VariableId, Variable>(
                            v.Id, 
                            v
                        );
                    }

                    return new System.Collections.Generic.KeyValuePair<VariableId, Variable>(
                        default(VariableId), 
                        null
                    );
                }
            }
            #endregion

            #region IDisposable implementation
            void System.IDisposable.Dispose() {
                this.m_Enumerator.Dispose();
            }
            #endregion
        }
        #endregion

        public static string CreateCacheKey(System.Guid userId, RALROVO.Db.Server.Shared.KeyValuePair[] keys) {
            // The second result of GetCacheKey is not needed here.
            string dummy;
            // XmlConvert gives a fixed, culture-independent text form of the Guid, so the same
            // user always yields the same key.
            return RALROVO.Db.Server.Shared.ValueRecord.GetCacheKey(XmlConvert.ToString(userId), keys, out dummy);
        }

        private static string CreateCacheKey(Variable variable) {
            return CreateCacheKey(variable.UserId, variable.Keys);
        }

        public void Add(Variable variable) {
            if (variable == null) {
                throw new System.ArgumentNullException("variable");
            }

            // Checked before anything is touched, so a duplicate id leaves both indexes and the
            // key cache unchanged.
            if (this.m_Variables.ContainsKey(variable.Id)) {
                throw new System.ArgumentException("Variable id already used: " + variable.Id);
            }

            var cacheKey = CreateCacheKey(variable);

            // Two variables of one user with the same keys would collide in the second index, so
            // this is rejected too.
            if (this.m_VariablesByCacheKey.ContainsKey(cacheKey)) {
                throw new System.ArgumentException("Variable keys already exist: " + cacheKey);
            }

            // Ensure keys are in key name cache and convert them
            this.m_KeyCache.EnsureKeyNames_ReqWriteLock(variable.Keys);
            // Key names must be registered before conversion, since the conversion looks names up
            // in the cache.
            var keys = this.m_KeyCache.ConvertKeys(variable.Keys, true);

            // Create cache object
            var cached = new CachedVariable(variable, keys);

            // Insert into structures
            this.m_Variables.Add(cached.Id, cached);
            // Both inserts come after every check, so a thrown exception cannot leave one index
            // filled and the other not.
            this.m_VariablesByCacheKey.Add(cacheKey, cached);
        }

        public void Remove(Variable variable) {
            if (variable == null) {
                throw new System.ArgumentNullException("variable");
            }

            CachedVariable stored;
            if (!this.m_Variables.TryGetValue(variable.Id, out stored)) {
                return;
            }

            var cacheKey = CreateCacheKey(stored.UserId, stored.Variable.Keys);

            // Nothing is done when the entry is missing, so removing an unknown
            // variable does not throw.
            this.m_Variables.Remove(variable.Id);
            // The key is built from the stored variable, so its cache key entry is dropped even
            // when the passed variable carries different keys.
            this.m_VariablesByCacheKey.Remove(cacheKey);
        }

        public void Set(Variable variable) {
            if (variable == null) {
                throw new System.ArgumentNullException("variable");
            }

            CachedVariable owner;
            if (this.m_VariablesByCacheKey.TryGetValue(CreateCacheKey(variable), out owner) && !owner.Id.Equals(variable.Id)) {
                throw new System.ArgumentException("Variable keys already exist: " + CreateCacheKey(variable));
            }

            // Remove old
            if (this.m_Variables.ContainsKey(variable.Id)) {
                // The old cache key has to be dropped first, because a change of keys gives a new
                // cache key and the old one would otherwise still point to this entry.
                var oldCached = this.m_Variables[variable.Id];

                // Keys come from the stored Variable, since the new variable may carry different
                // keys.
                var oldCacheKey = CreateCacheKey(oldCached.UserId, oldCached.Variable.Keys);
                this.m_VariablesByCacheKey.Remove(oldCacheKey);
            }

            // Prepare new
            var cacheKey = CreateCacheKey(variable);

            // As in Add, a cache key owned by another variable is rejected above, so the indexer
            // below only replaces this variable's own entry.
            this.m_KeyCache.EnsureKeyNames_ReqWriteLock(variable.Keys);
            var keys = this.m_KeyCache.ConvertKeys(variable.Keys, true);

            var cached = new CachedVariable(variable, keys);

            // Insert new into structures
            this.m_Variables[cached.Id] = cached;
            // Indexer assignment adds or replaces, so Set works for both new and existing ids.
            this.m_VariablesByCacheKey[cacheKey] = cached;
        }

        public int Count {
            get { return this.m_Variables.Count; }
        }

        public bool Exists(VariableId id) {
            return this.m_Variables.ContainsKey(id);
        }

        /// <summary>
        /// Returns null when the key is unknown, while Get by id throws instead.
        /// </summary>
        public Variable GetByCacheKey(string cacheKey) {
            CachedVariable cached;

            if (this.m_VariablesByCacheKey.TryGetValue(cacheKey, out cached)) {
                // Note: Do *not* modify the Variable object. Clone it first! Doing so would cause trouble with synching.
                return cached.Variable;
            }

            return null;
        }

        public Variable Get(VariableId id) {
            CachedVariable cached;

            if (this.m_Variables.TryGetValue(id, out cached)) {
                // Note: Do *not* modify the Variable object. Clone it first! Doing so would cause trouble with synching.
                return cached.Variable;
            }

            // A missing id throws ArgumentException; use Exists or TryGetCached to test without
            // one.
            throw new System.ArgumentException("Variable does not exist: " + id.ToString());
        }

        public CachedVariable GetCached(VariableId id) {
            CachedVariable cached;

            if (this.m_Variables.TryGetValue(id, out cached)) {
                // Note: Do *not* modify the Variable object. Clone it first! Doing so would cause trouble with synching.
                return cached;
            }

            throw new System.ArgumentException("Variable does not exist: " + id.Value);
        }

        public bool TryGetCached(VariableId id, out CachedVariable cached) {
            if (this.m_Variables.TryGetValue(id, out cached)) {
                return true;
            } else {
                // Sets the out value to null again when the lookup fails.
                cached = default(CachedVariable);
                return false;
            }
        }

        public override string ToString() {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Var count: {0}", this.m_Variables.Count);
        }
    }
}
