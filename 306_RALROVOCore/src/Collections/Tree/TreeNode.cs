using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.Core.Collections.Tree
{
    /// <summary>
    /// Root class for tree nodes
    /// </summary>
    public class TreeNode<T>
    {
        /// <summary>
        /// The active item of the node. This can be changed after (placing it in tree!?)
        /// </summary>
        T m_Item;

        /// <summary>
        /// Collection of child nodes
        /// </summary>
        TreeNodesCollection<T> m_SubNodes;

        /// <summary>
        /// parent node
        /// </summary>
        TreeNode<T> m_Parent;

        /// <summary>
        /// The current assigned item for the tree node
        /// </summary>
        public T Item
        {
            get { return m_Item; }
            set { m_Item = value; }
        }

        /// <summary>
        /// The parent node
        /// </summary>
        public TreeNode<T> Parent
        {
            get { return m_Parent; }
            // Only TreeNodesCollection sets this, so that Parent stays consistent with membership.
            internal set { m_Parent = value; }
        }

        /// <summary>
        /// The node collection of the sub nodes -> the child nodes
        /// </summary>
        public TreeNodesCollection<T> SubNodes
        {
            get { return m_SubNodes; }
        }

        /// <summary>
        /// Initilaizes the tree node with the item and creates a new sub node collection
        /// </summary>
        public TreeNode(T item)
        {
            m_Item = item;
            // The collection keeps this node as its owner, and it gives that owner to every child
            // added.
            m_SubNodes = new TreeNodesCollection<T>(this);
        }

        // delegate for producing path nam strings
        public delegate string PathNameDelegate(T item);

        /// <summary>
        /// Create a full path representation of the node
        /// </summary>
        /// <param name="pathNameCreator">Delegate for converting the value in the current node to a path name string</param>
        public string GetFullPath(PathNameDelegate pathNameCreator)
        {
            return GetFullPath(pathNameCreator, true);
        }

        /// <summary>
        /// Escape slashes in the path string according the provide parameter
        /// </summary>
        /// <param name="pathNameCreator">Delegate for converting the value in the current node to a path name string</param>
        /// <param name="escapeSlashes">if true, escapes slashes in the path name string</param>
        public string GetFullPath(PathNameDelegate pathNameCreator, bool escapeSlashes)
        {
            // Builds from the leaf upward, putting each parent's name in front. With parent "a"
            // and leaf "b" the result is "/a/b".
            string path = pathNameCreator(m_Item);
            TreeNode<T> parentNode = m_Parent;
            while (parentNode != null)
            {
                // Only ancestor names are escaped, and the node's own name never is. Parent "x/y"
                // with leaf "z" gives "/x\/y/z".
                path = (escapeSlashes ? EscapeSlashes(pathNameCreator(parentNode.Item)) : pathNameCreator(parentNode.Item)) + "/" + path;
                parentNode = parentNode.Parent;
            }
            return "/" + path;
        }

        private static string EscapeSlashes(string pathString)
        {
            // in current implementation we choose "\/" as the escaping sequence
            return pathString.Replace("/", "\\/");
        }

        /// <summary>
        /// Parses a path to string array
        /// </summary>
        /// <param name="fullPath">Full path string</param>
        public static string[] ParsePath(string fullPath)
        {
            // Throws ArgumentException for null, empty, or text without a leading '/'.
            if (fullPath == null || fullPath == string.Empty)
                throw new ArgumentException("path is null or empty string");
            if (fullPath[0] != '/')
                throw new ArgumentException("path must start with /");
            List<string> result = new List<string>();
            var parser = new ParseTokenizer(fullPath);
            foreach (var token in parser)
            {
                // An int token marks a separator slash and is skipped. Only string tokens become
                // path parts.
                if (token is int)
                    continue;
                if (token is string)
                {
                    result.Add((string)token);
                }
            }
            return result.ToArray();
        }

        // ParseTokenizer is provates struct used for path parsing
        struct ParseTokenizer : System.Collections.IEnumerable
        {
            /// <summary>
            /// pos is the read index. previous is 1 right after a separator slash, 0 at the start
            /// or after an empty segment, and otherwise the last character read.
            /// </summary>
            readonly string Source;
            int pos;
            int previous;
            public ParseTokenizer(string path)
            {
                this.Source = path;
                this.previous = 0;
                this.pos = 0;
            }
            public System.Collections.IEnumerator GetEnumerator()
            {
                object token = "";
                bool cont = true;
                while (cont)
                {
                    // reset the strBulder
                    StringBuilder sb = new StringBuilder();

                    if (Source.Length > pos)
                    {
                        // if we encounter a slash (/) directly we add a zero length string
                        if (Source[pos] == '/')
                        {
                            // if the previous character was also a "/" then we provide an zero length string
                            if (previous == 1)
                            {
                                previous = 0;
                                token = "";
                            }
                            else
                            {
                                previous = 1;
                                token = 1;
                            }
                            pos++;
                        }
                        else
                        {
                            while (true)
                            {
                                // A '\' adds the next character literally, even when that
                                // character is '/'. A trailing '\' is dropped.
                                if (Source.Length > pos && Source[pos] == '\\')
                                {
                                    // continue to next character (may even be '/')
                                    pos++;
                                    if (Source.Length > pos)
                                    {
                                        sb.Append(Source[pos], 1);
                                        previous = Source[pos];
                                    }
                                    // otherwise, ignore it. it's basically an escaping character
                                    pos++;
                                }
                                else
                                {
                                    if (Source.Length > pos)
                                    {
                                        if (Source[pos] != '/')
                                        {
                                            sb.Append(Source[pos], 1);
                                            previous = Source[pos];
                                            pos++;
                                        }
                                        else
                                        {
                                            // found slash, exiting the loop
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            token = sb.ToString();
                        }
                    }
                    else
                    {
                        // if last character was a slash (/) then we provide an zero length string
                        if (previous == 1 || previous == 0)
                        {
                            token = "";

                            // exit while after returning the token
                            cont = false;
                        }
                        else
                        {
                            // no more characters in source & the last character was not a slash! it's good time to break the loop
                            break;
                        }
                    }

                    // yield return to enumrator
                    yield return token;
                }
                yield break;
            }
        }
    }
}
