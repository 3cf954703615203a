/*
 * Keeps a menu tree keyed by full path, with one hidden root whose sub-parts are the top-level
 * entries. Add registers definitions as they arrive and creates any missing parent parts on the
 * way. UpdateAppearance then drops the parts that generators made last time, reruns the
 * generators, recomputes visibility from the top down and publishes the result. Every map and list
 * change happens under m_Lock, and the private helpers expect the caller to hold it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// The model of one menu (main, ribbon or context): the tree of menu parts built from the
    /// modules' MenuPartDefinitions, addressed by path; UpdateAppearance evaluates the parts'
    /// show/hide predicates and regenerates the dynamic parts.
    /// </summary>
    public class MenuManager : PropertyChangedNotifierBase, IViewModel
    {
        /// <summary>
        /// Guards m_Parts, m_Generators and m_DynamicParts. Define calls TryGetPart, which takes
        /// this lock again; that works because a thread may re-enter a lock it already holds.
        /// </summary>
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, MenuPart> m_Parts = new Dictionary<string, MenuPart>();
        private readonly List<MenuPartDefinition> m_Generators = new List<MenuPartDefinition>();
        private readonly List<MenuPart> m_DynamicParts = new List<MenuPart>();
        private readonly MenuPart m_Root;

        public MenuManager()
        {
            m_Root = new MenuPart( MenuPath.Create( "root" ).ParentPath, this );
            // The root is stored like any other part, so TryGetPart can return it; ToString leaves
            // it out.
            m_Parts.Add( m_Root.Path.Fullname, m_Root );
        }

        /// <summary>The top-level parts (tabs, top menu items).</summary>
        public IObservableList<MenuPart> Roots
        {
            get { return m_Root.SubParts; }
        }

        public SynchronizationContext UIContext
        {
            get { return GlobalContext.UIContext; }
        }

        public MenuPart TryGetPart( MenuPath path )
        {
            if (path == null)
                return null;
            lock (m_Lock)
            {
                MenuPart part;
                m_Parts.TryGetValue( path.Fullname, out part );
                return part;
            }
        }

        /// <summary>
        /// Registers a definition: a part (created with its parents), a dynamic generator, or a
        /// show/hide override of parts defined elsewhere.
        /// </summary>
        public void Add( MenuPartDefinition definition )
        {
            if (definition == null)
                throw new ArgumentNullException( "definition" );

            lock (m_Lock)
            {
                // The branches are checked in order: a DefiningPath wins over a generator, which
                // wins over plain Paths. A definition with none of the three is ignored.
                if (definition.DefiningPath != null)
                {
                    Define( definition, false );
                }
                else if (definition.DefiningGenerator != null)
                {
                    m_Generators.Add( definition );
                }
                else if (definition.Paths != null)
                {
                    foreach (var path in definition.Paths)
                    {
                        // Creates the part if it is missing. An override added before its defining
                        // part therefore leaves a placeholder named by its path, and the later
                        // definition fills in that same object.
                        var part = GetCreatePart( path );
                        if (definition.ShowPredicates != null)
                            foreach (var p in definition.ShowPredicates)
                                part.ShowPredicates.Add( p );
                        if (definition.HidePredicates != null)
                            foreach (var p in definition.HidePredicates)
                                part.HidePredicates.Add( p );
                    }
                }
            }
        }

        /// <summary>
        /// Regenerates the dynamic parts and sets each part's visibility from its predicates
        /// (every show predicate true, no hide predicate true; a group with no visible item is
        /// hidden), then tells the views (MenuUpdatedEvent).
        /// </summary>
        public void UpdateAppearance()
        {
            // Runs before the lock is taken and before any predicate below is evaluated.
            MenuEnumerableSource.UpdateAll();
            lock (m_Lock)
            {
                // Only the defining part of each generated definition is tracked. Parents created
                // along the way stay in the tree across updates.
                foreach (var part in m_DynamicParts)
                {
                    var parent = part.ParentPart;
                    if (parent != null)
                        parent.SubPartsInternal.Remove( part );
                    m_Parts.Remove( part.Path.Fullname );
                }
                m_DynamicParts.Clear();

                foreach (var generator in m_Generators)
                {
                    // A generator's own predicates decide whether it runs at all; a generator that
                    // is not shown adds nothing this round.
                    if (!IsShown( generator.ShowPredicates, generator.HidePredicates ))
                        continue;
                    var generated = generator.DefiningGenerator();
                    if (generated == null)
                        continue;
                    // Null entries and entries without a DefiningPath are skipped, so generated
                    // generators and path-only overrides have no effect.
                    foreach (var definition in generated.Where( x => x != null && x.DefiningPath != null ))
                        Define( definition, true );
                }

                foreach (var root in m_Root.SubPartsInternal)
                    UpdateVisibility( root );
            }

            // Published after the lock is released, carrying this manager and its top-level parts.
            ApplicationEvents.MenuUpdatedEvent.Publish( Tuple.Create( this, (IEnumerable<MenuPart>)Roots ) );
        }

        private void Define( MenuPartDefinition definition, bool dynamic )
        {
            bool existed = TryGetPart( definition.DefiningPath ) != null;
            var part = GetCreatePart( definition.DefiningPath );
            // A part that already existed, such as one defined statically, is not marked dynamic
            // and is never removed by UpdateAppearance.
            if (dynamic && !existed)
            {
                part.IsDynamic = true;
                m_DynamicParts.Add( part );
            }

            // A null Command or Parameter keeps the earlier value, while the metadata below is
            // overwritten even with null.
            if (definition.Command != null)
                part.Command = definition.Command;
            if (definition.Parameter != null)
                part.Parameter = definition.Parameter;

            SetMetadata( part, MenuMetadataKeys.Name, definition.Name );
            SetMetadata( part, MenuMetadataKeys.Hint, definition.Hint );
            SetMetadata( part, MenuMetadataKeys.Icon, definition.Icon );
            SetMetadata( part, MenuMetadataKeys.IsCompound, definition.Compound );
            SetMetadata( part, MenuMetadataKeys.HasExpandedStyle, definition.Expanded );
            if (definition.Metadata != null)
                foreach (var kvp in definition.Metadata)
                    SetMetadata( part, kvp.Key, kvp.Value );

            if (definition.ShowPredicates != null)
                foreach (var p in definition.ShowPredicates)
                    part.ShowPredicates.Add( p );
            if (definition.HidePredicates != null)
                foreach (var p in definition.HidePredicates)
                    part.HidePredicates.Add( p );
        }

        private static void SetMetadata( MenuPart part, string key, object value )
        {
            if (part.Metadata.ContainsKey( key ))
                part.Metadata[key] = value;
            else
                part.AddMetadata( new KeyValuePair<string, object>( key, value ) );
        }

        private MenuPart GetCreatePart( MenuPath path )
        {
            MenuPart part;
            if (m_Parts.TryGetValue( path.Fullname, out part ))
                return part;

            // Recursion builds ancestors first. For a missing c under b under a, with only a
            // present, it creates b, appends it to a, then creates c and appends it to b.
            var parent = path.ParentPath == null ? null : GetCreatePart( path.ParentPath );
            part = new MenuPart( path, this );
            SetMetadata( part, MenuMetadataKeys.Name, path.Name );
            SetMetadata( part, MenuMetadataKeys.HasExpandedStyle, false );
            m_Parts.Add( path.Fullname, part );
            if (parent != null)
                parent.SubPartsInternal.Add( part );
            return part;
        }

        private static bool IsShown( IEnumerable<MenuEnumerablePredicate> show, IEnumerable<MenuEnumerablePredicate> hide )
        {
            // Null predicates are ignored, and null or empty lists change nothing. With show
            // predicates [true, false], the part is hidden.
            return (show == null || show.All( x => x == null || x.Evaluate() )) &&
                   (hide == null || !hide.Any( x => x != null && x.Evaluate() ));
        }

        private bool UpdateVisibility( MenuPart part )
        {
            bool visible = IsShown( part.ShowPredicates, part.HidePredicates );
            bool anyChild = false;
            bool anyVisibleChild = false;
            // Children are visited from a copy of the list, and |= still makes each call. Every
            // descendant therefore gets its visibility set, even after a visible child is found.
            foreach (var child in part.SubPartsInternal.ToArray())
            {
                anyChild = true;
                anyVisibleChild |= UpdateVisibility( child );
            }
            // A part with children but no command is hidden when none of its children is visible,
            // even if its own predicates pass. A leaf depends on its predicates alone.
            if (anyChild && part.Command == null && !anyVisibleChild)
                visible = false;

            part.VisibilityByPredicates = visible;
            part.Visibility = visible;
            return visible;
        }

        public override string ToString()
        {
            lock (m_Lock)
            {
                // Lists every part except the root, in the dictionary's enumeration order.
                return string.Join( Environment.NewLine, m_Parts.Values.Where( x => x != m_Root ).Select( x => x.ToString() ) );
            }
        }
    }
}
