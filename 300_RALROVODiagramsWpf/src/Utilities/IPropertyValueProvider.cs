using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    //
    // Summary:
    //     IPropertyValueProvider is intended to be used in connection with creating a difference query,
    //     where the return value of this function defines the which properties shall be 
    //     considered for difference detection
    //
    // PropertiesControlUpper: PropertyGrid should have a special support for this interface
    //
    [Obsolete()]    //not used for the moment, so it is marked as obsolete 
    public interface IPropertyValueProvider : ICloneable
    {
        /// <summary>
        /// Returns the value of the given dependency property as read from Source.
        /// </summary>
        object GetValue(DependencyProperty p);
        object Source { get; set; }
    }
}
