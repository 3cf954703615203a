/*
 * Returns the IPropertyDefinitionOverride that applies to the given target object.
 */
namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public interface IPropertyDefinitionOverrideSource
    {
        IPropertyDefinitionOverride GetOverrideFor(object target);
    }
}
