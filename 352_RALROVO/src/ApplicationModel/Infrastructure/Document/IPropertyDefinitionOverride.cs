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
        
        void Set(PropertyDefinitionBase prop, object value);

        void Refresh();
    }
}
