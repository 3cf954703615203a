using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// IPropertyChangedNotifier interface represents Property notifier source 
    /// (notifies others about changes in the object property)
    /// </summary>
    public interface IPropertyChangedNotifier
    {
        /// <summary>
        /// Occurs when property is changed.
        /// </summary>
        event EventHandler Changed;
    }
}
