using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// Symbol table for the Shark language.
    /// </summary>
    public class SymbolTable
    {
        #region ThrowawayBufferPool
        /// <summary>
        /// Static pools shared by every table and query, so buffers taken here must go back to the
        /// same pool whatever table ran the query.
        /// </summary>
        internal static ThrowawayObjectPool<LibraryElement[]> m_ElementsPool;
        internal static ThrowawayObjectPool<int[]> m_WeightBufferPool;
        internal static ThrowawayObjectPool<Dictionary<LibraryElement, int>> m_ScopeAsDictPool;
        internal static ThrowawayObjectPool<HashSet<(string libraryname, IIdentifier fullname)>> m_NameCachePool;
        #endregion

        #region Utility Functions
        /// <summary>
        /// Common logic to routines that clear buffers by their type.
        /// </summary>
        /// <param name="state"></param>
        protected static void RecycleBuffers(ref QueryState state)
        {
            var elementsArray = state.Scope.Array;
            // The scope array is cleared before it goes back, so a pooled array keeps no
            // references to library elements between queries.
            Array.Clear(elementsArray, 0, elementsArray.Length);
            m_ElementsPool.Return(elementsArray);
            m_WeightBufferPool.Return(state.ResultWeight.Array);
            // The dictionary is emptied before it is returned, so the next query starts with no
            // scope weights.
            state.ScopeAsDict.Clear(); m_ScopeAsDictPool.Return(state.ScopeAsDict);
        }
        /// <summary>
        /// Common logic to routines that take a typed result and then clear buffers.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private static T GetTypedResultAndRecycleBuffers<T>(ref QueryState state) where T : LibraryElement
        {
            // The result array and count are read before recycling because RecycleBuffers leaves
            // the Result buffer alone; that array is returned separately below.
            var resultArray = state.Result.Array;

            var resultCount = state.Result.Count;
            RecycleBuffers(ref state);

            for (int i = 0; i < resultCount; i++)
            {
                // The first element of type T wins. Results are sorted by weight, so this is the
                // match from the nearest scope.
                if (resultArray[i] is T result)
                {
                    Array.Clear(resultArray, 0, resultArray.Length);
                    m_ElementsPool.Return(state.Result.Array);
                    return result;
                }
            }
            Array.Clear(resultArray, 0, resultArray.Length);
            m_ElementsPool.Return(state.Result.Array);
            return null;
        }
        /// <summary>
        /// Common logic to routines that take an untyped result and then clear buffers.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private static LibraryElement GetResultAndRecycleBuffers(ref QueryState state)
        {
            RecycleBuffers(ref state);
            var resultArray = state.Result.Array;

            // With TakeFirst and sorting, element 0 is the lowest-weight match; an empty result
            // gives null.
            var result = state.Result.Count > 0 ? resultArray[0] : null;
            Array.Clear(resultArray, 0, resultArray.Length);
            m_ElementsPool.Return(state.Result.Array);
            return result;
        }
        #endregion

        #region Search All
        /// <summary>
        /// Finds any name matching the query in the symbol table. This is more efficient than find, if only the first result is wanted.
        /// </summary>
        public LibraryElement FindAny(LibraryElement scope, IIdentifier name)
        {
            var state = new QueryState()
            {
                IncludeNullscope = false,
                TakeFirst = true
            };

            state.Init(scope, name);
            FindInternal<LibraryElement>(ref state);
            return GetResultAndRecycleBuffers(ref state);
        }
        /// <summary>
        /// Finds any name matching the query in the symbol table. This is more efficient than find, if only the first result is wanted.
        /// </summary>
        public LibraryElement FindAny(IEnumerable<LibraryElement> scope, IIdentifier name)
        {
            var state = new QueryState()
            {
                IncludeNullscope = true,
                TakeFirst = true
            };

            state.Init(scope, name);
            FindInternal<LibraryElement>(ref state);
            return GetResultAndRecycleBuffers(ref state);
        }
        /// <summary>
        /// Finds any name matching the query in the symbol table. This is more efficient than find, if only the first result is wanted.
        /// </summary>
        public T FindAny<T>(LibraryElement scope, IIdentifier name) where T : LibraryElement
        {
            var state = new QueryState()
            {
                IncludeNullscope = false,
                TakeFirst = true
            };

            state.Init(scope, name);
            FindInternal<T>(ref state);
            return GetTypedResultAndRecycleBuffers<T>(ref state);
        }
        /// <summary>
        /// Finds any name matching the query in the symbol table. This is more efficient than find, if only the first result is wanted.
        /// </summary>
        public T FindAny<T>(IEnumerable<LibraryElement> scope, IIdentifier name) where T : LibraryElement
        {
            var state = new QueryState()
            {
                IncludeNullscope = true,
                TakeFirst = true
            };

            state.Init(scope, name);
            FindInternal<T>(ref state);
            return GetTypedResultAndRecycleBuffers<T>(ref state);
        }
        /// <summary>
        /// Unsafe internal temporary array returner called semi-manually elsewhere.
        /// </summary>
        /// <param name="buffer"></param>
        public void Internal_ReturnResultsBuffer(LibraryElement[] buffer)
        {
            // Find hands its Result buffer to the caller without pooling it, so the caller must
            // pass that array back here once it is finished with the results.
            m_ElementsPool.Return(buffer);
        }
        #endregion

        #region Search All, Typed
        /// <summary>
        /// Finds any name matching the query in the symbol table.
        /// </summary>
        public LocalBuffer<LibraryElement> Find(LibraryElement scope, IIdentifier name)
        {
            var state = new QueryState()
            {
                IncludeNullscope = false
            };

            state.Init(scope, name);
            FindInternal<LibraryElement>(ref state);
            RecycleBuffers(ref state);
            // The Result array is not recycled here; the caller owns it and returns it through
            // Internal_ReturnResultsBuffer.
            return state.Result;
        }
        /// <summary>
        /// Finds any name matching the query in the symbol table.
        /// </summary>
        public LocalBuffer<LibraryElement> Find(IEnumerable<LibraryElement> scope, IIdentifier name)
        {
            var state = new QueryState()
            {
                IncludeNullscope = true
            };

            state.Init(scope, name);
            FindInternal<LibraryElement>(ref state);
            RecycleBuffers(ref state);
            return state.Result;
        }
        #endregion
        #region Default Scope
        /// <summary>
        /// Shortcut object for the symbol table of the base library.
        /// </summary>
        public static readonly SymbolTable BaseLibrary;
        /// <summary>
        /// Shortcut object for the default scope in which names are resolved, which is the default namespace in the base library.
        /// </summary>
        public static readonly IEnumerable<LibraryElement> DefaultScopes;
        #endregion
        #region Symbol table helper functions sruct object
        /// <summary>
        /// A ref struct, so it lives only on the stack and can hold a ReadOnlySpan. It is passed by
        /// ref so that FindInternal and its children all change the caller's copy.
        /// </summary>
        protected internal ref struct QueryState
        {
            /// <summary>
            /// Result table.
            /// </summary>
            public LocalBuffer<LibraryElement> Result;
            /// <summary>
            /// Weight of each corresponding element in the <see cref="Result"/> table.
            /// </summary>
            public LocalBuffer<int> ResultWeight;
            /// <summary>
            /// Object name sent to the original query.
            /// </summary>
            public IIdentifier Name;
            /// <summary>
            /// <see cref="Name"/> as a compound identifier.
            /// </summary>
            public ReadOnlySpan<IIdentifier> NameAsCompound;
            /// <summary>
            /// Original scope queue.
            /// </summary>
            public LocalBuffer<LibraryElement> Scope;
            /// <summary>
            /// <see cref="Scope"/> as a dictionary weight table.
            /// </summary>
            public Dictionary<LibraryElement, int> ScopeAsDict;
            /// <summary>
            /// Index to currently evaluated <see cref="NameAsCompound"/> when performing a recursive table scan.
            /// </summary>
            public int NameIndex;
            /// <summary>
            /// Index to currently evaluated <see cref="Scope"/> when performing a recursive table scan.
            /// </summary>
            public int ScopeIndex;
            /// <summary>
            /// Starting position on <see cref="NameAsCompound"/> when performing a recursive table scan.
            /// </summary>
            public int Nmin;
            /// <summary>
            /// After last item plus one position on <see cref="NameAsCompound"/> when performing a recursive table scan.
            /// </summary>
            public int Nmax;
            /// <summary>
            /// Starting position on <see cref="Scope"/> when performing a recursive table scan.
            /// </summary>
            public int Smin;
            /// <summary>
            /// After last item plus one position on <see cref="Scope"/> when performing a recursive table scan.
            /// </summary>
            public int Smax;
            /// <summary>
            /// Includes the null scope in <see cref="ScopeAsDict"/>.
            /// </summary>
            public bool IncludeNullscope;
            /// <summary>
            /// Sets the searching side to only take the first instance, instead of all instances.
            /// </summary>
            public bool TakeFirst;
            /// <summary>
            /// Sorts the results by scopes.
            /// </summary>
            public bool SortByScopes;

            /// <summary>
            /// Set the name index by position..
            /// </summary>
            /// <param name="ni"></param>
            public void SetNameIndex(int ni)
            {
                NameIndex = ni;
                // -1 selects every segment of the compound name; any other value selects one
                // segment. For A.B.C: -1 gives Nmin 0 and Nmax 3, and 1 gives Nmin 1 and Nmax 2.
                Nmin = NameIndex == -1 ? 0 : NameIndex;
                Nmax = NameIndex == -1 ? NameAsCompound.Length : NameIndex + 1;
            }
            /// <summary>
            /// Sets the scope index by position.
            /// </summary>
            /// <param name="si"></param>
            public void SetScopeIndex(int si)
            {
                ScopeIndex = si;
                Smin = ScopeIndex == -1 ? 0 : ScopeIndex;
                // Math.Min keeps the range inside the filled scope. For example, Count 3 with si 5
                // gives Smin 5 and Smax 3, so no scope is mapped.
                Smax = ScopeIndex == -1 ? Scope.Count : Math.Min(Scope.Count, ScopeIndex + 1);
                var scopeTable = Scope.Array;
                ScopeAsDict.Clear();
                for (int i = Smin; i < Smax; i++)
                {
                    if (scopeTable[i] != null)
                    {
                        // The weight is the scope's position in the queue, so earlier scopes sort
                        // first. If a scope appears twice, its later position overwrites the
                        // earlier one.
                        ScopeAsDict[scopeTable[i]] = i;
                    }
                }
                if (IncludeNullscope)
                {
                    // The null scope is weighted by the array length, which is beyond any real
                    // index, so parentless elements sort after every listed scope. For a 64-entry
                    // array the weight is 64.
                    ScopeAsDict[LibraryElement.NullElement] = scopeTable.Length;
                }

            }
        
            /// <summary>
            /// Initializes a state buffer for a search query, using a single name and a single scope.
            /// </summary>
            /// <param name="scope">Scope in which to query.</param>
            /// <param name="name">Name to query.</param>
            public void Init(LibraryElement scope, IIdentifier name)
            {
                Result.Init(m_ElementsPool.Get(), 0);
                ResultWeight.Init(m_WeightBufferPool.Get(), 0);
                Scope.Init(m_ElementsPool.Get(), 0);
                Scope.Add(scope);
                Name = name.CanonicalForm;
                // A plain name is treated as a compound of one segment, so the segment loops work
                // the same way for both.
                NameAsCompound = name is ICompoundIdentifier compoundName ? compoundName.GetIdentifiers(true) : new[] { Name };
                SortByScopes = true;
                // ScopeAsDict must be assigned before SetScopeIndex, which clears and refills it.
                ScopeAsDict = m_ScopeAsDictPool.Get();
                SetNameIndex(-1);
                SetScopeIndex(-1);
            }
            /// <summary>
            /// Initializes a state buffer for a search query, using a single name and a multiple scopes.
            /// </summary>
            /// <param name="scope">Scope in which to query.</param>
            /// <param name="name">Name to query.</param>
            public void Init(IEnumerable<LibraryElement> scope, IIdentifier name)
            {
                Result.Init(m_ElementsPool.Get(), 0);
                ResultWeight.Init(m_WeightBufferPool.Get(), 0);
                Scope.Init(m_ElementsPool.Get(), 0);
                Scope.AddRange(scope);
                Name = name.CanonicalForm;
                NameAsCompound = name is ICompoundIdentifier compoundName ? compoundName.GetIdentifiers(true) : new[] { Name };
                SortByScopes = true;
                ScopeAsDict = m_ScopeAsDictPool.Get();
                SetNameIndex(-1);
                SetScopeIndex(-1);
            }
            /// <summary>
            /// Adds a result element to the search state buffer.
            /// </summary>
            /// <param name="element">Element to add.</param>
            /// <param name="weight">Weight / relative scope level of the result element.</param>
            public void AddResult(LibraryElement element, int weight)
            {
                Result.Add(element);
                ResultWeight.Add(weight);
            }
            /// <summary>
            /// Clears the result table up to a specific original element count.
            /// </summary>
            /// <param name="startingIndex"></param>
            public void ClearResult(int startingIndex)
            {
                if (startingIndex == 0)
                {
                    Result.Reset();
                    ResultWeight.Reset();
                }
                else
                {
                    Result.RemoveRange(startingIndex, Result.Count - startingIndex);
                    ResultWeight.RemoveRange(startingIndex, (int)Result.Count - startingIndex);
                }
            }
            /// <summary>
            /// Sorts the result by scope.
            /// </summary>
            /// <param name="startingIndex"></param>
            /// <param name="count"></param>
            public void SortResult(int startingIndex, int count)
            {
                var resultArray = Result.Array;
                var resultWeightArray = ResultWeight.Array;
                // Bubble sort that swaps only on strictly greater weights, so equal weights keep
                // the order in which they were added.
                for (int i = startingIndex + count - 1; i > 0; --i)
                {
                    bool swapped = false;
                    for (int j = 0; j < i; ++j)
                    {
                        if (resultWeightArray[j] > resultWeightArray[j + 1])
                        {
                            swapped = true;
                            var tempElement = resultArray[j];
                            resultArray[j] = resultArray[j + 1];
                            resultArray[j + 1] = tempElement;

                            var tempWeight = resultWeightArray[j];
                            resultWeightArray[j] = resultWeightArray[j + 1];
                            resultWeightArray[j + 1] = tempWeight;
                        }
                    }
                    // A pass with no swap means the range is already ordered.
                    if (!swapped)
                    {
                        break;
                    }
                }
            }

            
        }
        #endregion
        #region Base functions
        /// <summary>
        /// Table entry.
        /// </summary>
        protected class TableEntry
        {
            /// <summary>
            /// Chronological list of symbols, basically.
            /// </summary>
            public List<LibraryElement> ElementsAsList;
            /// <summary>
            /// Indexing scope (backup) to element ordered list.
            /// </summary>
            public Dictionary<LibraryElement, int> Parent2ItemMap;
        }
        /// <summary>
        /// Internal dictionary.
        /// </summary>
        private Dictionary<IIdentifier, TableEntry> m_Table = new Dictionary<IIdentifier, TableEntry>(100);
        /// <summary>
        /// Gets the amount of symbols in the table.
        /// </summary>
        public int Count { get { return m_Table.Count; } }
        /// <summary>
        /// Internal search method.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        protected internal virtual void FindInternal<T>(ref QueryState state)
            where T : LibraryElement
        {
            // Each non-last segment's matches become the scope for the next segment. For A.B, the
            // matches of A are the scopes searched for B.
            for (int i = state.Nmin; i < state.Nmax; ++i)
            {
                var name = state.NameAsCompound[i].CanonicalForm;
                var entry = GetEntry(name);
                if (entry == null)
                {
                    break;
                }
                var isLast = (i == state.Nmax - 1);
                if (entry != null)
                {
                    var scopeQueue = state.Scope.Array;
                    var scopeQueueCount = state.Scope.Count;
                    var start = state.Result.Count;
                    if (entry.Parent2ItemMap == null)
                    {
                        var entryList = entry.ElementsAsList;
                        for (int q = 0; q < entryList.Count; ++q)
                        {
                            var item = entryList[q];
                            // Linear path for small entries: it keeps only elements whose parent
                            // is in the current scope table and takes that parent's weight.
                            if (state.ScopeAsDict.TryGetValue(item.ParentElement, out var weight))
                            {
                                // The type filter applies only to the final segment; intermediate
                                // segments must be allowed to match containers of any type.
                                if (isLast && !(item is T)) { continue; }
                                state.AddResult(item, weight);
                            }
                        }
                    }
                    else
                    {
                        // Indexed path: one lookup per scope instead of a full list scan. The map
                        // holds one index per parent, so at most one element per parent is found.
                        var itemMaps = entry.Parent2ItemMap;
                        for (int q = 0; q < scopeQueueCount; ++q)
                        {
                            var item = scopeQueue[q];

                            if (item != null && itemMaps.TryGetValue(item, out var item_idx))
                            {
                                var item_ = entry.ElementsAsList[item_idx];
                                if (state.ScopeAsDict.TryGetValue(item_.ParentElement, out var weight))
                                {
                                    if (isLast && !(item_ is T)) { continue; }
                                    state.AddResult(item_, weight);
                                }
                            }
                        }
                    }

                    // Only this entry's newly added range needs sorting, and only when it has more
                    // than one match.
                    if (state.Result.Count - start > 1 && state.SortByScopes)
                    {
                        state.SortResult(start, (int)(state.Result.Count - start));
                    }
                    // With TakeFirst, the search stops once the last segment has been resolved.
                    if (isLast && state.TakeFirst)
                    {
                        break;
                    }
                    if (!isLast && state.Nmax - state.Nmin > 1)
                    {
                        // The buffers are swapped: the results become the new scope, the old scope
                        // array is reused as an empty result buffer, and the scope weights are
                        // rebuilt from the new scope.
                        state.Scope.Init(state.Result.Array, state.Result.Count);
                        state.SetScopeIndex(-1);
                        state.Result.Init(scopeQueue, 0);
                        state.ResultWeight.Reset();
                    }
                }
            }
        }
        /// <summary>
        /// Internally creates an entry if it does not exist, and returns it.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TableEntry GetCreateEntry(IIdentifier name)
        {
            if (m_Table.TryGetValue(name, out var ent) == false)
            {
                ent = new TableEntry() { ElementsAsList = new List<LibraryElement>(2) };
                m_Table[name] = ent;
            }
            return ent;
        }
        /// <summary>
        /// Internally gets an entry if it exists, otherwise, it returns null.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TableEntry GetEntry(IIdentifier name)
        {
            m_Table.TryGetValue(name, out var ent);
            return ent; // may be null
        }
        private void Insert(TableEntry tab, LibraryElement element)
        {
            // An entry stays list-only until it holds 50 elements. From then on, a parent map is
            // built from all existing elements and kept up to date.
            if (tab.ElementsAsList.Count < 50)
            {
                tab.ElementsAsList.Add(element);
                return;
            }
            else
            {
                if (tab.Parent2ItemMap == null)
                {
                    tab.Parent2ItemMap = new Dictionary<LibraryElement, int>(50, ScopeComparer.Instance);

                    for (int i = 0; i < tab.ElementsAsList.Count; ++i)
                    {
                        // When several elements share a parent, the later index overwrites the
                        // earlier one.
                        tab.Parent2ItemMap[tab.ElementsAsList[i].ParentElement] = i;
                    }
                }
            }

            // Even if we repeat the name, this does not get indexed (it leaves garbage in the middle of the matter)
            tab.Parent2ItemMap[element.ParentElement] = tab.ElementsAsList.Count;
            tab.ElementsAsList.Add(element);
        }
        /// <summary>
        /// Inserts an item to the table.
        /// </summary>
        /// <param name="element"></param>
        internal virtual void Insert(LibraryElement element)
        {
            var tab = GetCreateEntry(element.NameIdentifier.CanonicalForm);
            Insert(tab, element);
        }
        protected internal virtual void Insert(SymbolTable other)
        {
            foreach (var kvp in other.m_Table)
            {
                var ct = GetCreateEntry(kvp.Key);
                var okt = kvp.Value;

                var thp = ct.ElementsAsList;
                var ohp = okt.ElementsAsList;
                for (int i = 0; i < ohp.Count; ++i)
                {
                    var item = ohp[i];
                    // Elements already present are skipped by equality, so merging the same table
                    // twice adds nothing.
                    if (!thp.Contains(item))
                    {
                        Insert(ct, item);
                    }
                }
            }
        }
        #endregion
   

        private bool ScopeEqual(LibraryElement sc1, LibraryElement sc2)
        {
            return (sc1 == sc2) ||
                (sc1 is Namespace && sc2 is Namespace && Equals(sc1.FullNameIdentifier, sc2.FullNameIdentifier));
        }
    
        private void InsertDeep(LibraryElement elem)
        {
            // The parent is inserted before its children; recursion depth equals the nesting depth
            // of the library.
            Insert(elem);

            foreach (var child in elem.Children)
            {
                InsertDeep(child);
            }
        }

        public SymbolTable() { }
        public SymbolTable(Library lib)
        {
            InsertDeep(lib.DefaultNamespace);
        }

        static SymbolTable()
        {
            // The base library table is built once per process and reused by every compound table.
            BaseLibrary = new SymbolTable(Library.BaseLibrary);
            DefaultScopes = new[] { Library.BaseLibrary.DefaultNamespace }.AsEnumerable();
            
            // The pool size is at least 4 and grows with the number of cores. The element pool is
            // twice as large because each query takes two element arrays, one for Result and one
            // for Scope.
            var poolSize = Math.Max(4, Environment.ProcessorCount);
            m_ElementsPool = new ThrowawayObjectPool<LibraryElement[]>(poolSize * 2,
                () => new LibraryElement[64]);
            m_WeightBufferPool = new ThrowawayObjectPool<int[]>(poolSize,
                () => new int[64]);
            m_ScopeAsDictPool = new ThrowawayObjectPool<Dictionary<LibraryElement, int>>(poolSize,
                () => new Dictionary<LibraryElement, int>(ScopeComparer.Instance),
                d => d.Clear());
            m_NameCachePool = new ThrowawayObjectPool<HashSet<(string, IIdentifier)>>(poolSize,
                () => new HashSet<(string, IIdentifier)>(7));
        }
    }
}
