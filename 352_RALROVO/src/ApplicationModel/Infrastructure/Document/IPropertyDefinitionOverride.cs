namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// A per-target override of property definitions, obtained through
    /// IPropertyDefinitionOverrideSource.GetOverrideFor.
    /// </summary>
    public interface IPropertyDefinitionOverride
    {
        bool IsDefinedFor(PropertyDefinitionBase prop);

        bool HasDefaultValue(PropertyDefinitionBase prop);

        object Get(PropertyDefinitionBase prop);

        /// <summary>
        /// True and the value when the property does not hold its default; else false (value: the default).
        /// </summary>
        bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value);
        
        void Set(PropertyDefinitionBase prop, object value);

        void Refresh();
    }
}
