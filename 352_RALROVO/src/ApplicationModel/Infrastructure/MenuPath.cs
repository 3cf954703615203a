/*
 * Dotted menu path made of string segments, which Create roots at an empty first segment. For
 * example, Create("File", "Save") stores ["", "File", "Save"], giving Fullname ".File.Save" and
 * Name "Save". Create(parent, ...) and >> append segments, and ParentPath drops the last one.
 */
using System;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Equals is not overridden, so two paths with the same segments are still distinct objects.
    /// </summary>
    public class MenuPath
    {
        private readonly string[] m_Parts;

        public string Fullname { get; private set; }
        public string Name { get; private set; }

        private MenuPath( params string[] path )
        {
            m_Parts = path;
            Fullname = string.Join( ".", m_Parts );
            Name = m_Parts[m_Parts.Length - 1];
        }

        private MenuPath()
        {
        }

        public static MenuPath Create( params string[] path )
        {
            // An empty segment list is rejected with an ArgumentException that has no message.
            if (path.Length == 0)
                throw new ArgumentException();

            return new MenuPath( new string[] { string.Empty }.Concat( path ).ToArray() );
        }

        public static MenuPath Create( MenuPath parent, params string[] path )
        {
            if (path.Length == 0)
                throw new ArgumentException();

            return new MenuPath( parent.m_Parts.Concat( path ).ToArray() );
        }

        /// <summary>
        /// A sub-path of the given name: <c>BaseMenuPaths.CM_Specific &gt;&gt; "name"</c> (the form 424's
        /// menus use), as Create(parent, name).
        /// </summary>
        public static MenuPath operator >>(MenuPath parent, string name)
        {
            return Create(parent, name);
        }

        /// <summary>
        /// Builds a new MenuPath on each read with the last segment dropped: .File.Save gives
        /// .File, .File gives the root with an empty Fullname, and the root alone gives null.
        /// </summary>
        public MenuPath ParentPath
        {
            get
            {
                if (m_Parts.Length > 1)
                {
                    var selection = from x in m_Parts.Select( ( x, i ) => new { x, i } ) where x.i < m_Parts.Length - 1 select x.x;
                    return new MenuPath( selection.ToArray() );
                }
                else
                {
                    return null;
                }
            }
        }

        // diagnostics

        public override string ToString()
        {
            return Fullname;
        }
    }
}
