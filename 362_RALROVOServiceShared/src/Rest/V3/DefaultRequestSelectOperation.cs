using System;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Type of JSON serialization property filter
    /// </summary>
    public enum DefaultRequestSelectOperation
    {
        /// <summary>
        /// Return only properties, which are in define list.
        /// </summary>
        Include,
        /// <summary>
        /// Return all properties except properties in the list.
        /// </summary>
        Exclude
    } 
}
