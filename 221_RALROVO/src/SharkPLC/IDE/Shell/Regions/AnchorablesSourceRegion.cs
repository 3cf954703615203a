/*
 * Defines an attached string property that turns a DockingManager into a named region when set on
 * it. The change callback gets the region adapter mappings from the service locator, finds the
 * adapter registered for the control's type, and passes it the control and the new name. Setting
 * the property on any other object, in the designer, or with no locator or mapping available only
 * stores the value.
 */
using System;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.ServiceLocation;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class AnchorablesSourceRegion : DependencyObject
    {
        /// <summary>
        /// Set from XAML on a DockingManager. The region name passed to the adapter is the new
        /// value of this property.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), 
                                                typeof(AnchorablesSourceRegion),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback((d, e) =>
                    {
                        // On any other object the value is still stored, but no region is created.
                        var control = d as DockingManager;
                        if (control == null)
                            return;

                        if (Application.Current == null
                            || Application.Current.MainWindow == null)
                        { // This indicates that code is being run
                          // in WPF/Blend designer mode, in which
                          // case we should just exit since services
                          // and MEF are not all the way loaded.
                            return;
                        }

                        try
                        {
                            if (ServiceLocator.Current == null)
                                return;

                            var rap = ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
                            if (rap == null)
                                return;

                            // The mapping is looked up by the control's runtime type. If no
                            // adapter is registered for that type, the name is stored and nothing
                            // else happens.
                            var adapter = rap.GetMapping(d.GetType());
                            if (adapter == null)
                                return;

                            // A non-string new value reaches the adapter as null because of the
                            // as-cast.
                            adapter.Initialize(d, e.NewValue as String);
                        }
                        catch (Exception ex)
                        {
                            // Every failure from the lookup or from adapter initialization is
                            // rethrown with a single message, and the original exception is kept
                            // as its inner exception.
                            throw new Exception("Unable to create region", ex);
                        }
                    })));

        /// <summary>
        /// This static getter and setter pair is the accessor pattern WPF needs so XAML can use
        /// Name as an attached property.
        /// </summary>
        public static string GetName(DependencyObject obj)
        {
            return (string)obj.GetValue(NameProperty);
        }

        public static void SetName(DependencyObject obj, string value)
        {
            obj.SetValue(NameProperty, value);
        }
    }
}
