using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// Shared storage and lookup for per-element, per-diagram and global per-type values of type T.
    /// </summary>
    public class PropertyResolverBase<T>
    {
        /// <summary>
        /// fetches DiagramComponent for input object
        /// </summary>
        /// <param name="o">query object</param>
        /// <returns>resulting DiagramComponent</returns>
        public static DiagramComponent GetDiagramComponentForObject(DependencyObject o)
        {
            DiagramComponent dc = null;

            FrameworkElement fe = o as FrameworkElement;
            if (fe != null)
            {
                // Only elements placed directly in a DiagramTreeLayer have a diagram; anything
                // else gets null and so has no diagram scope.
                DiagramTreeLayer dtLayer = fe.Parent as DiagramTreeLayer;
                if (dtLayer != null && dtLayer.DiagramTree != null)
                    dc = dtLayer.DiagramTree.DiagramComponent;
            }
            return dc;
        }

        /// <summary>
        /// gets DiagramComponent scoped table
        /// </summary>
        /// <param name="dc">diagram component</param>
        /// <param name="propertyType">type of value</param>
        /// <returns>resulting dictionary mapper</returns>
        protected static Dictionary<Type, T> GetDiagramTable(DiagramComponent dc, Type propertyType)
        {
            // Each value type T gets its own table keyed by typeof(T), so actions and adorners
            // never share entries.
            var table = dc.PropertyTypeMappers[propertyType] as Dictionary<Type, T>;
            if (table == null)
            {
                table = new Dictionary<Type, T>();
                dc.PropertyTypeMappers.Add(propertyType, table);
            }
            return table;
        }

        /// <summary>
        /// gets DiagramComponent static scoped table
        /// </summary>
        /// <param name="propertyType">type of value</param>
        /// <returns>resulting dictionary mapper</returns>
        protected static Dictionary<Type, T> GetDiagramTable(Type propertyType)
        {
            var table = DiagramComponent.StaticPropertyTypeMappers[propertyType] as Dictionary<Type, T>;
            if (table == null)
            {
                table = new Dictionary<Type, T>();
                DiagramComponent.StaticPropertyTypeMappers.Add(propertyType, table);
            }
            return table;
        }

        /// <summary>
        /// fetches enumerator returning input type and all supertypes (only derived from DependencyObject)
        /// </summary>
        protected static IEnumerable<Type> GetTypeSupertypeEnumerator(Type t,DiagramComponent dc)
        {
            // Yields the type and then each base type, stopping before DispatcherObject, so the
            // nearest mapped ancestor wins in diagram lookup.
            if (t.IsSubclassOf(typeof(DependencyObject)))
            {
                yield return t;
                while ((t = t.BaseType) != typeof(DispatcherObject))
                    yield return t;
            }
            else
                throw new Exception("Cannot save values for object not descending from DependencyObject type");
        }

        /// <summary>
        /// fetches diagram scoped value
        /// </summary>
        /// <param name="o">object for which retrieves value</param>
        protected static T ResolveDiagramTypeValue(DependencyObject o)
        {
            T result = default(T);
            DiagramComponent dc = GetDiagramComponentForObject(o);
            var type = o.GetType();
            if (dc != null)
            {
                var diagramScopedTableTypeMapper = GetDiagramTable(dc, typeof(T));
                // Diagram lookup walks base types, so a value mapped to a base class applies to
                // subclasses unless one nearer is mapped.
                foreach (Type it in GetTypeSupertypeEnumerator(type, dc))
                    if (diagramScopedTableTypeMapper.ContainsKey(it))
                    {
                        result = diagramScopedTableTypeMapper[it];
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// fetches global static scoped values
        /// </summary>
        /// <param name="o">object for which retrieves value</param>
        protected static T ResolveTypeValue(DependencyObject o)
        {
            T result = default(T);
            var type = o.GetType();
            // The global lookup matches the exact runtime type only; base types are not searched,
            // unlike the diagram scope.
            var staticTypeMapper = GetDiagramTable(typeof(T));
            if (staticTypeMapper.ContainsKey(type))
                result = staticTypeMapper[type];
            return result;
        }

        /// <summary>
        /// fetches property local value of value which not equals its defauilt value - defalt value is fetched from property metadata
        /// </summary>
        /// <param name="prop">Dependency property</param>
        /// <param name="o">input object to search in</param>
        protected static T ResolveLocalValue(DependencyProperty prop, DependencyObject o)
        {
            T result = default(T);
            var metadata = prop.GetMetadata(o);

            // Reference comparison with the metadata default: when the property still holds its
            // default, the local scope counts as unset and null is returned for reference types.
            if (metadata.DefaultValue != o.GetValue(prop))
                result = (T)o.GetValue(prop);

            return result;
        }

        /*Static setters and getters - global scope values*/
        /// <summary>
        /// static setter type value: setter mapping value to (primarily MyDiagramComponent) type passed as a parameter.
        /// </summary>
        /// <param name="t">type for which value is supposed to be mapped</param>
        /// <param name="value">value to be mapped</param>
        protected static void SetValue(Type t, T value)
        {
            if (t.IsSubclassOf(typeof(DependencyObject)))
            {
                var staticTypeMapper = GetDiagramTable(typeof(T));
                // The indexer overwrites any existing mapping for the type.
                staticTypeMapper[t] = value;
            }
            else
                throw new Exception("type given in parameter is not type of subclass of DependencyObject");
        }

        /// <summary>
        /// static getter fetchs type value from (primarily MyDiagramComponent) global static scope
        /// </summary>
        /// <param name="t">type for which value is fetched</param>
        /// <returns>fetched value</returns>
        protected static T GetValue(Type t)
        {
            if (t.IsSubclassOf(typeof(DependencyObject)))
            {
                var staticTypeMapper = GetDiagramTable(typeof(T));
                return staticTypeMapper.ContainsKey(t) ? staticTypeMapper[t] : default(T);
            }
            else
                throw new Exception("type given in parameter is not type of subclass of DependencyObject");
        }
        /// <summary>
        /// setter maps value to DiagramComponent scope, type must be of type FrameworkElement, because only they can be the members of DiagramTree
        /// </summary>
        /// <param name="dc">DiagramComponent in which value will be mapped</param>
        /// <param name="t">type for which value hi supposed to be mapped</param>
        protected static void SetValue(DiagramComponent dc, Type t, T value)
        {
            // Diagram scope accepts FrameworkElement and its subclasses, since only those can sit
            // in a DiagramTree layer.
            if (dc != null)
                if (t == typeof(FrameworkElement) || t.IsSubclassOf(typeof(FrameworkElement)))
                {
                    var diagramScopedMapper = GetDiagramTable(dc, typeof(T));
                    if (diagramScopedMapper.ContainsKey(t))
                        diagramScopedMapper[t] = value;
                    else
                        diagramScopedMapper.Add(t, value);

                }
                else
                    throw new Exception("type given in parameter is not type of subclass of FrameworkElement, which is the lowest class in hierarchy which can reside in DiagramTree");
            else
                throw new Exception("Diagram cannot be null, use different form of this method");
        }

        /// <summary>
        /// getter fetching value from DiagramComponent scope, must be type of FrameworkElement, becaus only they can be the members of DiagramTree
        /// </summary>
        /// <param name="dc">Diagram in which value exist</param>
        /// <param name="t">type for which value is supposed to be fetched</param>
        /// <returns>resulting value</returns>
        protected static T GetValue(DiagramComponent dc, Type t)
        {
            if (dc != null)
                if (t == typeof(FrameworkElement) || t.IsSubclassOf(typeof(FrameworkElement)))
                {
                    var diagramScopedMapper = GetDiagramTable(dc, typeof(T));
                    // A missing entry yields default(T), which callers treat as no value in this
                    // scope.
                    return diagramScopedMapper.ContainsKey(t) ? diagramScopedMapper[t] : default(T);
                }
                else
                    throw new Exception("type given in parameter is not type of subclass of FrameworkElement, which is the lowest class in hierarchy which can reside in DiagramTree");
            else
                throw new Exception("Diagram cannot be null, use different form of this method");

        }

        /// <summary>
        /// Static setter, which sets value as a property local value
        /// </summary>
        /// <param name="prop">Dependency property</param>
        /// <param name="o">query object</param>
        /// <param name="value">value to set</param>
        protected static void SetValue(DependencyProperty prop, DependencyObject o, T value)
        {
            o.SetValue(prop, value);
        }

        /// <summary>
        /// Static getter fetching value of property
        /// </summary>
        /// <param name="prop">Dependency property</param>
        /// <param name="o">query object</param>
        /// <returns>resulting value</returns>
        protected static T GetValue(DependencyProperty prop, DependencyObject o)
        {
            // The cast throws if the property holds a value of another type.
            return (T)(o.GetValue(prop));
        }

    }
}
