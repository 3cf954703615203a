/*
 * Holds a wrapper's child list, which is created only on the first AddChild. AddChild appends the
 * child and calls RegisterParent on it, so the child can walk back up to this wrapper. Until a
 * child is added, Children yields an empty sequence. FlatChildren walks the subtree depth first
 * and yields each child before that child's own descendants.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ImageParser;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    public abstract class BaseChildWrapper : BaseWrapper, IDialogItemWrapper, IDialogItemWrapperWithChildren
    {
        private List<IDialogItemWrapper> m_Children;

        /// <summary>
        /// False both before the first AddChild, when the list is null, and for an empty list.
        /// </summary>
        public virtual bool IsStructured => m_Children != null && m_Children.Count > 0;
        public IEnumerable<IDialogItemWrapper> Children => m_Children ?? Enumerable.Empty<IDialogItemWrapper>();

        public IEnumerable<IDialogItemWrapper> FlatChildren
        {
            get
            {
                if (!IsStructured)
                    yield break;

                foreach(var ch in Children)
                {
                    yield return ch;

                    // Only children that implement IDialogItemWrapperWithChildren are descended
                    // into.
                    if (ch is IDialogItemWrapperWithChildren)
                    {
                        foreach (var c in (ch as IDialogItemWrapperWithChildren).FlatChildren)
                            yield return c;
                    }
                }
            }
        }

        public void AddChild(IDialogItemWrapper child)
        {
            if (m_Children == null)
                m_Children = new List<IDialogItemWrapper>();

            m_Children.Add(child);
            child.RegisterParent(this);
        }
    }
}
