/*
 * Base for sorts that read one value per row as a pair: the value and whether it is defined for
 * that row. The pair comes either from a property definition or from a supplied function.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.ApplicationModel.View.Sorting
{
    public abstract class ValueSortBase<T> : SortBase
    {
        public Func<object, Tuple< T, bool >> TargetValue { get; private set; }

        public ValueSortBase(PropertyDefinitionBase<T> targetProperty)
        {
            // Each lookup calls both Get and IsDefinedFor on the row.
            TargetValue = (x) => Tuple.Create(targetProperty.Get(x), targetProperty.IsDefinedFor(x));
        }

        public ValueSortBase(Func<object, Tuple<T, bool>> targetValue)
        {
            TargetValue = targetValue;
        }
    }
}
