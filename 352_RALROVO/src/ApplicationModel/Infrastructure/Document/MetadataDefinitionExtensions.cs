using System;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// MetadataDefinition's value lookups called on the target (the form 419's metadata
    /// properties call, x.GetValue(DisplayName, filter)).
    /// </summary>
    public static class MetadataDefinitionExtensions
    {
        public static T GetValue<T>(this object target, PropertyDefinitionBase<T> metadataprop, Func<object, object, bool> originalTargetFilter = null)
        {
            return MetadataDefinition.GetValue(target, metadataprop, originalTargetFilter);
        }

        public static IEnumerable<T> GetAllValues<T>(this object target, PropertyDefinitionBase<T> metadataprop, Func<object, object, bool> originalTargetFilter = null)
        {
            return MetadataDefinition.GetAllValues(target, metadataprop, originalTargetFilter);
        }
    }
}
