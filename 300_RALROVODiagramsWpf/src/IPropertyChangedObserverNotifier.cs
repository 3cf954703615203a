using System;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// Defines interface which provides changes in the observed object to third parties
    /// </summary>
    public interface IPropertyChangedObserverNotifier
    {
        /// <summary>
        /// Occurs when property is changed.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
		/// Gets or sets the target.
		/// </summary>
		/// <value>The target.</value>
		/// <returns>Target object (Observed object)</returns>
		object Target { get; set; }
    }
}
