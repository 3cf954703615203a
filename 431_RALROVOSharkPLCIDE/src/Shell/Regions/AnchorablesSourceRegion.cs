/*
 * Defines an attached Name property that, when set on a DockingManager, creates a region with that
 * name. It looks up the RegionAdapterMappings through the service locator, takes the adapter
 * registered for the manager's type and initializes it with the new name. It works only after the
 * locator provider is set and the mapping exists, because a null at any step makes the callback
 * return without creating a region.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class AnchorablesSourceRegion : DependencyObject
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AnchorablesSourceRegion),
                new FrameworkPropertyMetadata(null,new PropertyChangedCallback((d,e)=>
                {
                    // Other element types are ignored, so the property has no effect anywhere but
                    // on a DockingManager.
                    if(!(d is DockingManager))
                        return;
                    // Skipped while the application has no main window, so setting the property
                    // before the shell window exists creates no region.
                    if (Application.Current == null || Application.Current.MainWindow == null)
                        return;
                    try
                    {
                        if (ServiceLocator.Current == null)
                            return;
                        var mappings = ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
                        if (mappings == null)
                            return;
                        var regionAdapter = mappings.GetMapping(d.GetType());
                        if (regionAdapter == null)
                            return;
                        regionAdapter.Initialize(d, e.NewValue as string);
                    }
                    catch (Exception ex)
                    {
                        // Any failure during lookup or initialization is rethrown as a new
                        // exception, with the original kept as InnerException.
                        throw new Exception("Unable to create region", ex);
                    }
                })));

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
