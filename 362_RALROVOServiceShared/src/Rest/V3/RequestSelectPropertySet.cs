namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Which properites of object to send in response
    /// </summary>
    public enum RequestSelectPropertySet
    {
        /// <summary>
        /// Create structure of object with default nulls values if the request property <see cref="V3BaseRequest.Select"/> is defined as null or don't contain it.
        /// </summary>
        DefaultProperties = 0,
        /// <summary>
        /// if the request property Select is non-null and the items collection is empty, serialize only identifiers if present otherwise consider empty response (empty collection or {} for custom methods) Can be used for methods modifying data where only identifiers need to be returned
        /// </summary>
        NoProperties = 1,
        /// <summary>
        /// If the request property <see cref="V3BaseRequest.Select"/> is non-null and the selection defined by <see cref="V3BaseRequestSelect.DefinedProperties"/> is empty or not defined, serialize all object properties
        /// </summary>
        AllProperties = 2
    }
}
