/*
 * Resolves adorners for a diagram object from the same three scopes and in the same order as
 * actions: its local AdornersProperty value, then the list for its type or a base type in its
 * DiagramComponent, then the global list for its exact type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.Diagrams.Wpf.Adorners;
using RALROVO.Diagrams.Wpf.AdornersBase;
using RALROVO.Diagrams.Wpf.XmlHelpers;

namespace RALROVO.Diagrams.Wpf
{
    public sealed class AdornersResolver : PropertyResolverBase<AdornersList>
    {
        /// <summary>
        /// Results are produced lazily. Each scope is read only when enumeration reaches it, and
        /// every new enumeration reads the current tables again.
        /// </summary>
        public static IEnumerable<AdornerBase> ResolveAdorners(DependencyObject o)
        {
            AdornersList adorners = null;
            adorners = ResolveLocalValue(DiagramComponent.AdornersProperty, o);
            if (adorners != null)
            {
                foreach (var adorner in adorners)
                    yield return adorner;
            }
            adorners = ResolveDiagramTypeValue(o);
            if (adorners != null)
            {
                foreach (var adorner in adorners)
                    yield return adorner;
            }
            adorners = ResolveTypeValue(o);
            if (adorners != null)
            {
                foreach (var adorner in adorners)
                    yield return adorner;
            }
        }


        public static void SetAdorners(Type t, List<AdornerBase> adorners)
        {
            // Each setter stores a new AdornersList built from the given list, not the list
            // itself.
            SetValue(t, new AdornersList(adorners));
        }

        public static void SetAdorners(DependencyObject o, List<AdornerBase> adorners)
        {
            SetValue(DiagramComponent.AdornersProperty, o, new AdornersList(adorners));
        }

        public static void SetAdorners(DiagramComponent dc, Type t, List<AdornerBase> adorners)
        {
            SetValue(dc, t, new AdornersList(adorners));
        }
    }



}
