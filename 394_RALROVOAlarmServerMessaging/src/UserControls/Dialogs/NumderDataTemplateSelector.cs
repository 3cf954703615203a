/*
 * Template selector that gives every non-null item the resource keyed "DataTemplate", looked up
 * from the container. A null item gets null, so no template is chosen.
 */
using RALROVO.DataModel;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    public class NumderDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            if( item != null )
            {
                return ((FrameworkElement)container).FindResource( "DataTemplate" ) as DataTemplate;
            }
            return null;
        }
    }
}
