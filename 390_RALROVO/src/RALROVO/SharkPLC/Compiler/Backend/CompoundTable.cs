/*
 * Searches several symbol tables as one, resolving a dotted name one part at a time across all of
 * them. For each part, every child table contributes matches. The compound sorts the merged list
 * once by scope weight and drops entries with the same library and full name, and the survivors
 * become the scope for the next part. Namespaces are keyed without their library, so a namespace
 * declared in several libraries continues the search as one scope. The search borrows the caller's
 * QueryState, overwrites its scope, name window and sort flag, and restores them before returning.
 */
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Collections;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// Compound symbol table for the Shark language.
    /// </summary>
    public sealed class CompoundTable : SymbolTable
    {
        private List<SymbolTable> m_Children = new List<SymbolTable>(10);
        /// <summary>
        /// Enumerates the form-able tables that build up this one.
        /// </summary>
        public List<SymbolTable> Children { get { return m_Children; } }
        /// <summary>
        /// Condenses all children into unified tables if possible.
        /// </summary>
        public void Flatten()
        {
            // Merges each child after the first that has fewer than 10000 symbols into
            // Children[0]; larger ones stay separate. The index steps back after removal so the
            // shifted element is not skipped. Example: [Base, A(50), B(20000), C(10)] ends as
            // [Base+A+C, B].
            for (int i = 1; i < Children.Count; ++i)
            {
                if (Children[i].Count < 10000)
                {
                    // Children[0] may be the shared static base table, so it is first replaced by
                    // a freshly built copy and merging never alters the shared one.
                    if (ReferenceEquals(Children[0], SymbolTable.BaseLibrary))
                        Children[0] = new SymbolTable(Library.BaseLibrary);
                    Children[0].Insert(Children[i]);
                    Children.RemoveAt(i);
                    --i;
                }
            }
        }
        public CompoundTable() { }
        public CompoundTable(IEnumerable<Library> libraries) : this()
        {
            foreach (var item in libraries)
            {
                // The base library reuses the prebuilt shared table instead of building another.
                if (item == Library.BaseLibrary)
                    Children.Add(SymbolTable.BaseLibrary);
                else
                    Children.Add(new SymbolTable(item));
            }
        }

        /// <summary>
        /// With dontUnifyNamespaces true, matches for the last name part come back without the
        /// duplicate pass. RecycleBuffers returns the scope, weight and dictionary buffers but not
        /// the Result array handed back here.
        /// </summary>
        public LocalBuffer<LibraryElement> Find(IEnumerable<LibraryElement> scopes, IIdentifier name, bool dontUnifyNamespaces)
        {
            var state = new QueryState()
            {
                IncludeNullscope = true
            };

            state.Init(scopes, name);
            FindInternal<LibraryElement>(ref state, dontUnifyNamespaces);
            RecycleBuffers(ref state);
            return state.Result;
        }

        protected internal override void FindInternal<T>(ref QueryState state) 
        {
            FindInternal<T>(ref state, false);
        }

        /// <summary>
        /// Compound version of Find.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private void FindInternal<T>(ref QueryState state, bool dontUnifyNamespaces)
            where T : LibraryElement
        {
            // Saves the caller's fields that the loop changes; r marks where this search's results
            // begin, so earlier results are kept.
            var sortByScopes = state.SortByScopes;
            var q = state.Scope;
            var mi = state.Nmin;
            var mx = state.Nmax;
            var r = state.Result.Count;
            var ni = state.NameIndex;
            var nc = state.NameAsCompound;

            var set2 = m_NameCachePool.Get();

            // Children skip their own sorting; the merged list is sorted once after all of them
            // have run.
            state.SortByScopes = false;
            // Copies the scope into a pooled array so it can be replaced for each name part
            // without touching the caller's buffer q.
            state.Scope.Init(m_ElementsPool.Get(), 0);
            state.Scope.AddRange(q.Span());

            for (int hm = mi; hm < mx; ++hm)
            {

                bool dupName = false;

                state.ClearResult(r);
                // Narrows the name window to the single part hm, so each child matches only that
                // part and never advances the scope itself.
                state.SetNameIndex(hm);
                for (int m = 0; m < Children.Count; ++m)
                {
                    var child = Children[m];
                    // Only the last part is filtered by T; earlier parts may match any element,
                    // such as a namespace, to serve as the next scope.
                    if (hm == nc.Length - 1)
                    {
                        child.FindInternal<T>(ref state);
                    }
                    else
                    {
                        child.FindInternal<LibraryElement>(ref state);
                    }
                }
                if (sortByScopes)
                {
                    state.SortResult(0, (int)state.Result.Count);
                }

                if (hm == nc.Length - 1 & dontUnifyNamespaces)
                {
                    break;
                }
                /// 
                /// For duplicate checks, we make a copy of the current dataset if needed.
                /// 
                state.Scope.Reset();
                {
                    var resultArray = state.Result.Array;
                    var resultCount = (int)state.Result.Count;
                    for (int i = r; i < resultCount; ++i)
                    {
                        var item = resultArray[i];
                        var lp = (item.FullNameIdentifier.CanonicalForm);

                        // Key is (library name, canonical full name), with an empty library name
                        // for namespaces; the first occurrence joins the next scope, and later
                        // ones only set dupName.
                        if (set2.Add((item is Namespace ? string.Empty : item.Library.Name, lp)))
                        {
                            state.Scope.Add(item);
                        }
                        else
                        {
                            dupName = true;

                        }

                    }
                }
                set2.Clear();

                // On the last part, a duplicate-free list is kept with its weights; otherwise it
                // is rebuilt from the unique entries, all at weight 0.
                if (hm == nc.Length - 1)
                {
                    if (!dupName)
                    {
                        break;
                    }
                    state.ClearResult(r);
                    {
                        var scopeArray = state.Scope.Array;

                        for (int i = 0, sc = (int)state.Scope.Count; i < sc; ++i)
                        {
                            state.AddResult(scopeArray[i], 0);
                        }
                    }

                    break;
                }
                state.SetScopeIndex(-1);


            }


            m_NameCachePool.Return(set2);
            m_ElementsPool.Return(state.Scope.Array);

            // Restores the caller's sort flag, scope and name window; SetScopeIndex(-1) rebuilds
            // ScopeAsDict for the restored scope.
            state.SortByScopes = sortByScopes;
            state.Scope = q;
            state.SetScopeIndex(-1);
            state.SetNameIndex(ni);

        }

        /// <summary>
        /// This will be thrown if used, internal calls either use the flat table or children immediately.
        /// </summary>
        /// <param name="element"></param>
        internal override void Insert(LibraryElement element)
        {
            throw new ApplicationException();
        }
    }
}
