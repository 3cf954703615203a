/*
 * Base node of the compiler's library tree. Each element has a write-once name, a single parent
 * (NullElement when detached), an array of children, and a library and full name that are resolved
 * lazily. Children change either through SetChildren or through an edit transaction returned by
 * EditChildren. Both paths publish a fresh array instead of altering the old one, and both keep
 * every child's ParentElement in step. Transactions are shared per parent through a static
 * registry guarded by one global lock, and each transaction's own monitor serialises its editors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RALROVO.SharkPLC.Compiler.Utilities;
using static RALROVO.SharkPLC.Compiler.Utilities.Formatters;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    [DebuggerDisplay("fqn = {" + nameof(FullNameIdentifier) + "." + nameof(CasePreservingIdentifier.OptEscapedValue) + "}")]
    public class LibraryElement : IFormattable
    {
        #region State

        /// <summary>
        /// Replaced as a whole on every edit and never modified in place, so arrays already handed
        /// out by Children stay unchanged.
        /// </summary>
        private LibraryElement[] m_Children;
        private CasePreservingIdentifier m_NameIdentifier;
        private CasePreservingCompoundIdentifier m_FullNameIdentifier;
        private LibraryElement m_ParentElement;
        private Library m_Library;

        #endregion

        #region API

        /// <summary>
        /// With no transaction open on this element, the new array is swapped in directly. Old
        /// children are detached first and new ones attached afterwards, because the ParentElement
        /// setter throws when an attached element gets another parent. With a transaction open,
        /// this call joins it, waits for its monitor, replaces the transaction's list, and the list
        /// is published when the transaction is disposed.
        /// </summary>
        public void SetChildren(IEnumerable<LibraryElement> elements)
        {
            if (!CanHoldChildren)
                throw new InvalidOperationException("This element cannot carry children");

            var newChildren = elements.ToArray();
            ChildrenTransaction commit;
            lock (m_TransactionsLocker)
            {
                if (!m_ActiveTransactions.TryGetValue(this, out commit))
                {
                    commit = null;
                    var oldChildren = Interlocked.Exchange(ref m_Children, newChildren);
                    for (int i = 0; i < oldChildren.Length; ++i)
                        oldChildren[i].ParentElement = NullElement;
                    for (int i = 0; i < newChildren.Length; ++i)
                        newChildren[i].ParentElement = this;
                }
                else
                    commit.KeepAlive();
            }

            if (commit != null)
            {
                // Entered after the global lock is released, so waiting on another editor does not
                // block other elements. The KeepAlive above keeps the transaction registered in
                // the meantime.
                commit.Enter();
                using (commit)
                {
                    commit.Clear();
                    commit.AddRange(newChildren);
                }
            }
        }

        /// <summary>
        /// Returns the transaction already open on this element, or registers a new one seeded with
        /// the current children. The activation count is raised under the global lock and the
        /// monitor is taken afterwards. Concurrent editors of one element thus queue on the same
        /// transaction and see each other's changes in its list. Nothing appears in Children until
        /// Dispose.
        /// </summary>
        public ILibraryElementEditChildrenTransaction EditChildren()
        {
            if (!CanHoldChildren)
                throw new InvalidOperationException("This element cannot carry children");

            ChildrenTransaction commit;
            lock (m_TransactionsLocker)
            {
                if (!m_ActiveTransactions.TryGetValue(this, out commit))
                    m_ActiveTransactions.Add(this, commit = new ChildrenTransaction(this));
                commit.KeepAlive();
            }

            commit.Enter();
            return commit;
        }

        /// <summary>
        /// Detaches each given element from its current parent, grouping elements by parent so that
        /// each parent is edited in one transaction. Example with a(P), b(Q), c(P), d(R), e(Q): the
        /// first pass removes a and c from P. The loop then takes Q from b, removes b and e, and
        /// compacts d to the front. A final pass removes d from R. An empty sequence does nothing.
        /// </summary>
        public static void OrphanElements(IEnumerable<LibraryElement> toRemove)
        {
            using (var en = toRemove.GetEnumerator())
            {
                if (en.MoveNext())
                {
                    var elements = new List<LibraryElement>(); // don't need persistant allocations; we'll only use this buffer for a short while, and then clear it

                    var nodeMatch = new List<LibraryElement>();
                    var leftover = new List<LibraryElement>();

                    // separate siblings of currentElement out
                    var currentParent = en.Current.ParentElement;
                    do
                    {
                        if (currentParent == en.Current.ParentElement)
                            nodeMatch.Add(en.Current);
                        else
                            leftover.Add(en.Current);
                    } while (en.MoveNext());

                    // remove the known siblings right away
                    using (var elementEditTransaction = currentParent.EditChildren())
                    {
                        for (int i = 0; i < nodeMatch.Count; i++)
                            elementEditTransaction.Remove(nodeMatch[i]);
                    }

                    int leftoverCount = leftover.Count;
                    while (leftoverCount > 0)
                    {
                        // prepare the buffer
                        elements.Clear(); // we can clear the old buffer out, since we don't keep any state in the elements variable

                        // check the first item and use it as current parent
                        currentParent = leftover[0].ParentElement;
                        // Counts this pass's matches and is also the distance by which unmatched
                        // items are shifted forward.
                        int removed = 0;
                        for (int index = 0; index < leftoverCount; index++)
                        {
                            if (leftover[index].ParentElement == currentParent)
                            {
                                elements.Add(leftover[index]);
                                ++removed;
                            }
                            else // elements that still require processing are advanced to the beginning of the list of leftovers
                                leftover[index - removed] = leftover[index];
                        }

                        using (var elementEditTransaction = currentParent.EditChildren())
                        {
                            for (int i = 0; i < elements.Count; i++)
                                elementEditTransaction.Remove(elements[i]);
                        }

                        leftoverCount -= removed;
                    }
                }
            }
        }

        /// <summary>
        /// Recursive walk to the root: a detached element has depth 0, its child 1, and so on.
        /// </summary>
        public int Depth => ParentElement == NullElement ? 0 : ParentElement.Depth + 1;

        public string ClrName => GetType().Name;

        /// <summary>The name and the full name's parts as the format templates read them (Resource1).</summary>
        public string Name => NameIdentifier.Value;

        public string[] FullNameSeq => FullNameIdentifier.Value;

        /// <summary>
        /// Returns the current array itself. Since edits replace the array rather than change it, a
        /// reference taken here is a stable snapshot.
        /// </summary>
        public IReadOnlyList<LibraryElement> Children => m_Children;

        public ReadOnlySpan<LibraryElement> ChildrenSpan => m_Children.AsSpan();

        /// <summary>
        /// Leaf types override this to false, which makes SetChildren and EditChildren throw
        /// InvalidOperationException.
        /// </summary>
        protected virtual bool CanHoldChildren => true;

        /// <summary>
        /// Gets the library of this element or an invalid library instance if this has no container library.
        /// </summary>
        public Library Library
        {
            // Walks up the parents until one yields a library and caches the result in this
            // element, so a later move does not change the value returned. If no library is found
            // on the chain, InvalidLibrary is returned and nothing is cached.
            get
            {
                if (m_Library == null && m_ParentElement != NullElement)
                    m_Library = m_ParentElement.Library;
                return m_Library ?? Library.InvalidLibrary;
            }
        }

        public CasePreservingIdentifier NameIdentifier
        {
            get => m_NameIdentifier;
            // Write-once: assignment succeeds only while the name is still Empty, and a second
            // assignment throws.
            set
            {
                if (m_NameIdentifier != CasePreservingIdentifier.Empty)
                    throw new InvalidOperationException();
                m_NameIdentifier = value;
            }
        }

        /// <summary>
        /// Built on first read and then cached, so name or parent changes made after that are not
        /// reflected. Detached elements and direct children of their library's default namespace
        /// get only their own identifier. Other elements extend the parent's full name, so T inside
        /// namespace A, which sits in the default namespace, yields A followed by T. The flag
        /// passed to Create marks namespaces.
        /// </summary>
        public CasePreservingCompoundIdentifier FullNameIdentifier => m_FullNameIdentifier
                                                                      ?? (m_FullNameIdentifier =
                                                                          ParentElement == NullElement
                                                                              ? CasePreservingCompoundIdentifier.Create(
                                                                                  NameIdentifier,
                                                                                  this is Namespace)
                                                                              : ParentElement == Library.DefaultNamespace
                                                                                  ? CasePreservingCompoundIdentifier.Create(
                                                                                      NameIdentifier,
                                                                                      this is Namespace)
                                                                                  : CasePreservingCompoundIdentifier.Create(
                                                                                      ParentElement.FullNameIdentifier,
                                                                                      NameIdentifier,
                                                                                      this is Namespace));

        /// <summary>
        /// Yields this element first and then each ancestor, stopping before NullElement, so a
        /// detached element yields only itself.
        /// </summary>
        public IEnumerable<LibraryElement> ParentChain
        {
            [NotNull]
            [ItemNotNull]
            get
            {
                LibraryElement top = this;
                LibraryElement @new;
                do
                {
                    yield return top;
                    top = @new = top.ParentElement;
                } while (@new != NullElement);
            }
        }

        public LibraryElement ParentElement
        {
            get => m_ParentElement;
            // Only detaching (assigning NullElement) or attaching a currently detached element is
            // allowed. Moving an attached element straight to another parent throws, which is why
            // the editing code always resets a parent before setting a new one.
            protected set
            {
                if (m_ParentElement != NullElement && value != NullElement)
                    throw new InvalidOperationException();

                m_ParentElement = value;
            }
        }

        #endregion

        #region Util

        /// <summary>
        /// Maps each element that has an open edit to its shared transaction; it is read and
        /// written only under m_TransactionsLocker.
        /// </summary>
        private static Dictionary<LibraryElement, ChildrenTransaction> m_ActiveTransactions = new Dictionary<LibraryElement, ChildrenTransaction>();
        private static readonly object m_TransactionsLocker = new object();

        /// <summary>
        /// Sentinel used in place of null to mean "no parent".
        /// </summary>
        internal static readonly LibraryElement NullElement = new LibraryElement();

        #endregion

        #region Object Overrides

        public override string ToString()
        {
            return ToString("G", null);
        }

        /// <summary>
        /// Passes the format string and this element to the template formatter; the provider is not
        /// used.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return Formatters.StringTemplateFormatter.Format(format, this);
        }

        #endregion

        protected LibraryElement() : this(null)
        {
        }

        /// <summary>
        /// Starts detached, unnamed and childless. A null library is resolved later through the
        /// parent chain.
        /// </summary>
        protected LibraryElement(Library library)
        {
            m_NameIdentifier = CasePreservingIdentifier.Empty;
            m_ParentElement = NullElement;
            m_Library = library;
            m_Children = Array.Empty<LibraryElement>();
        }

        /// <summary>
        /// A helper class that implements the child editing transaction
        /// </summary>
        private class ChildrenTransaction : ILibraryElementEditChildrenTransaction
        {
            /// <summary>
            /// Working copy of the parent's children. Edits here change ParentElement immediately
            /// but reach the parent's Children only on Dispose.
            /// </summary>
            private List<LibraryElement> m_InnerList;
            private LibraryElement m_Parent;
            /// <summary>
            /// Number of callers that have joined; Dispose unregisters the transaction when it
            /// reaches zero.
            /// </summary>
            private int m_ActivationCount;
            /// <summary>
            /// Held by whoever is currently editing. Monitor is reentrant, so one thread can join
            /// more than once.
            /// </summary>
            private readonly object m_Locker = new object();

            public ChildrenTransaction(LibraryElement parent)
            {
                m_Parent = parent;
                m_InnerList = new List<LibraryElement>(parent.Children);
            }

            private void SetParent(LibraryElement target)
            {
                target.ParentElement = m_Parent;
            }

            private void ResetParent(LibraryElement target)
            {
                target.ParentElement = NullElement;
            }

            public LibraryElement this[int index]
            {
                get => m_InnerList[index];
                // Detaches the replaced element before attaching the new one, as the ParentElement
                // setter requires.
                set
                {
                    ResetParent(m_InnerList[index]);
                    SetParent(value);
                    m_InnerList[index] = value;
                }
            }

            public int Count => m_InnerList.Count;

            public bool IsReadOnly => false;

            public bool Contains(LibraryElement item)
            {
                return m_InnerList.Contains(item);
            }

            public void CopyTo(LibraryElement[] array, int arrayIndex)
            {
                m_InnerList.CopyTo(array, arrayIndex);
            }

            public int IndexOf(LibraryElement item)
            {
                return m_InnerList.IndexOf(item);
            }

            public void Insert(int index, LibraryElement item)
            {
                SetParent(item);
                m_InnerList.Insert(index, item);
            }

            public void Add(LibraryElement item)
            {
                SetParent(item);
                m_InnerList.Add(item);
            }

            public bool Remove(LibraryElement item)
            {
                if (m_InnerList.Remove(item))
                {
                    ResetParent(item);
                    return true;
                }
                return false;
            }

            public void RemoveAt(int index)
            {
                ResetParent(m_InnerList[index]);
                m_InnerList.RemoveAt(index);
            }

            /// <summary>
            /// Records where the appended range starts, so the added items can be found again by
            /// position after AddRange has consumed toAdd.
            /// </summary>
            public void AddRange(IEnumerable<LibraryElement> toAdd)
            {
                int i = m_InnerList.Count;
                m_InnerList.AddRange(toAdd);
                for (; i < m_InnerList.Count; i++)
                    SetParent(m_InnerList[i]);
            }

            public void Clear()
            {
                for (int i = 0; i < m_InnerList.Count; i++)
                    ResetParent(m_InnerList[i]);
                m_InnerList.Clear();
            }

            public IEnumerator<LibraryElement> GetEnumerator()
            {
                return m_InnerList.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return m_InnerList.GetEnumerator();
            }

            public void KeepAlive()
            {
                ++m_ActivationCount;
            }

            public void Enter()
            {
                System.Threading.Monitor.Enter(m_Locker);
            }

            /// <summary>
            /// Discards unpublished edits. It reloads the parent's current children, detaches
            /// working items that are not among them, and reattaches published children whose
            /// parent was cleared during editing.
            /// </summary>
            public void Reset()
            {
                var newChildren = m_Parent.Children.ToList();
                var swap = new HashSet<LibraryElement>(newChildren);
                for (int i = 0; i < m_InnerList.Count; ++i)
                {
                    if (!swap.Contains(m_InnerList[i]))
                        ResetParent(m_InnerList[i]);
                }
                m_InnerList = newChildren;
                for (int i = 0; i < m_InnerList.Count; ++i)
                    if (m_InnerList[i].ParentElement != m_Parent)
                        SetParent(m_InnerList[i]);
            }

            /// <summary>
            /// Publishes the working list as a new array, using the shared empty array when the
            /// list is empty. It then lowers the activation count under the global lock and
            /// unregisters the transaction at zero. The monitor is released last, so the next
            /// waiting editor starts only after the publish. Monitor.Exit must run on the thread
            /// that called Enter.
            /// </summary>
            public void Dispose()
            {
                LibraryElement[] newChildren;
                if (m_InnerList.Count == 0)
                    newChildren = Array.Empty<LibraryElement>();
                else
                    newChildren = m_InnerList.ToArray();
                Interlocked.Exchange(ref m_Parent.m_Children, newChildren);
                lock (LibraryElement.m_TransactionsLocker)
                {
                    if (--m_ActivationCount <= 0)
                    {
                        LibraryElement.m_ActiveTransactions.Remove(m_Parent);
                    }
                }
                System.Threading.Monitor.Exit(m_Locker);
            }
        }
    }
}
