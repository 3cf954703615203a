/*
 * Defines an attached string property that turns a DockingManager into a named region. When the
 * value changes, the region adapter registered for the element's runtime type is looked up through
 * the service locator and initialized with the new name. Nothing happens for other element types,
 * without a current application or main window, or when no locator, mapping set or adapter is
 * found.
 */
using System;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using CommonServiceLocator;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class AnchorablesSourceRegion : DependencyObject
    {
        public static string GetName(DependencyObject obj)
        {
            return (string)obj.GetValue(AnchorablesSourceRegion.NameProperty);
        }

        public static void SetName(DependencyObject obj, string value)
        {
            obj.SetValue(AnchorablesSourceRegion.NameProperty, value);
        }

        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AnchorablesSourceRegion), new FrameworkPropertyMetadata(null, delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockingManager dockingManager = d as DockingManager;
            if (dockingManager != null)
            {
                if (Application.Current != null)
                {
                    if (Application.Current.MainWindow != null)
                    {
                        // Any exception from the lookup or from adapter initialization is rethrown
                        // wrapped as "Unable to create region", with the original kept as the
                        // inner exception.
                        try
                        {
                            if (ServiceLocator.Current != null)
                            {
                                RegionAdapterMappings regionAdapterMappings = ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
                                if (regionAdapterMappings != null)
                                {
                                    // The key passed is the element's runtime type; the
                                    // bootstrapper registers the dock manager's adapter under
                                    // typeof(DockingManager).
                                    IRegionAdapter mapping = regionAdapterMappings.GetMapping(d.GetType());
                                    if (mapping != null)
                                    {
                                        mapping.Initialize(d, e.NewValue as string);
                                    }
                                }
                            }
                        }
                        catch (Exception innerException)
                        {
                            throw new Exception("Unable to create region", innerException);
                        }
                    }
                }
            }
        }));
    }
}
