/*
 * Picks "DataTemplate2" for sequences with a non-null first element and returns null otherwise.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    public class OtherDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            if( item != null && item is System.Collections.IEnumerable )
            {
                var sequence = (System.Collections.IEnumerable)item;
                // Only the first element is read. An empty list or one starting with null fails,
                // and a string such as "ab" passes because it enumerates characters.
                if( sequence.Cast<object>().FirstOrDefault() != null )
                    return ((FrameworkElement)container).FindResource( "DataTemplate2" ) as DataTemplate;
            }
            return null;
        }
    }
}
