using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Walks the visual tree: parents and children of a type, the first focusable element, the
    /// window of an element, and hit tests in screen coordinates (device-independent units).
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>The nearest visual (or logical, for non-visuals) ancestor of the type, or null.</summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (DependencyObject d = GetParent(child); d != null; d = GetParent(d))
            {
                var found = d as T;
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The first descendant of the type, breadth first, or null.</summary>
        public static T GetFirstChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (var d in EnumerateVisualTree<T>(parent, x => true))
                if (d != parent) return d;
            return null;
        }

        /// <summary>The first descendant of the type whose Name is the given name, or null.</summary>
        public static T GetFirstChildByName<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            foreach (var d in EnumerateVisualTree<T>(parent, x => true))
                if (d != parent && d.Name == name) return d;
            return null;
        }

        /// <summary>The element and its descendants of the type that pass the filter, breadth first.</summary>
        public static IEnumerable<T> EnumerateVisualTree<T>(this DependencyObject root, Func<T, bool> filter) where T : DependencyObject
        {
            if (root == null) yield break;
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var d = queue.Dequeue();
                var t = d as T;
                if (t != null && filter(t)) yield return t;
                if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                {
                    int count = VisualTreeHelper.GetChildrenCount(d);
                    for (int i = 0; i < count; i++) queue.Enqueue(VisualTreeHelper.GetChild(d, i));
                }
            }
        }

        /// <summary>The first focusable, visible and enabled descendant, or null.</summary>
        public static IInputElement GetFirstFocusableChild(this IInputElement parent)
        {
            var root = parent as DependencyObject;
            foreach (var e in EnumerateVisualTree<UIElement>(root, x => x.Focusable && x.IsVisible && x.IsEnabled))
                if (e != root) return e;
            return null;
        }

        public static Window GetParentWindow(this DependencyObject element)
        {
            return element == null ? null : Window.GetWindow(element);
        }

        /// <summary>True when the screen point lies within the element's bounds.</summary>
        public static bool PointInside(this UIElement element, Point screenPoint)
        {
            if (element == null || PresentationSource.FromVisual(element) == null) return false;
            var source = PresentationSource.FromVisual(element);
            var topLeft = source.CompositionTarget.TransformFromDevice.Transform(element.PointToScreen(new Point(0, 0)));
            return new Rect(topLeft, element.RenderSize).Contains(screenPoint);
        }

        /// <summary>True when the screen point lies within the window's client area.</summary>
        public static bool PointInsideClientRectangle(this Window window, Point screenPoint)
        {
            var content = window == null ? null : window.Content as UIElement;
            return content != null ? content.PointInside(screenPoint) : window != null && window.PointInside(screenPoint);
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(d);
                if (parent != null) return parent;
            }
            return LogicalTreeHelper.GetParent(d);
        }
    }
}
