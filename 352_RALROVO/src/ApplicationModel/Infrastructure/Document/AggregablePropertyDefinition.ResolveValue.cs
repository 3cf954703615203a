using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class AggregablePropertyDefinition<T>
    {
        /// <summary>
        /// The values the repositories hold for the target, in layer order, folded with the
        /// Aggregator (without one, the last layer holding a value wins); with no value in any
        /// layer, the initializer's value, else the default.
        /// </summary>
        protected T ResolveValue(PropertyFlagsState state, IEnumerable<PropertyDictionary> repositories)
        {
            bool found = false;
            T result = default(T);
            foreach (var dict in repositories)
            {
                T value;
                if (!TryGetValueFrom(state.Target, dict, out value))
                    continue;
                result = found && Aggregator != null ? Aggregator(result, value) : value;
                found = true;
            }
            if (found)
                return result;
            return Initializer != null ? Initializer(state.Target) : DefaultValue;
        }
    }
}
