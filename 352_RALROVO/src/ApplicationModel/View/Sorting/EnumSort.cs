/*
 * Sorts rows by an Enum value: rows without the value come first, then rows whose value is null,
 * then values in the order of the default Enum comparer.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Collections.Generic;
using System;

namespace RALROVO.ApplicationModel.View.Sorting
{

    /// <summary>
    /// A sort class; values will be of type Enum
    /// </summary>
    public class EnumSort : ValueSortBase<Enum>
    {
        /// <summary>
        /// Reads the property value and whether it is defined for the row; the cast to Enum
        /// requires the stored value to be an enum or null.
        /// </summary>
        public EnumSort(PropertyDefinitionBase targetProperty) 
            : this(x => Tuple.Create((Enum)targetProperty.Get(x), targetProperty.IsDefinedFor(x)))
        { }

        public EnumSort(Func<object, Tuple<Enum, bool>> targetValue)
            : base(targetValue)
        {
        }

        protected override int CompareImplementation(object x, object y)
        {
            var xval = this.TargetValue(x);
            var yval = this.TargetValue(y);
            if (!xval.Item2 && !yval.Item2)
                return 0;
            if (!xval.Item2)
                return -1;
            if (!yval.Item2)
                return 1;

            if (xval.Item1 == null && yval.Item1 == null)
                return 0;
            if (xval.Item1 == null)
                return -1;
            if (yval.Item1 == null)
                return 1;

            // Enum's comparison orders by underlying value and throws when the two values are of
            // different enum types.
            return Comparer<Enum>.Default.Compare(xval.Item1, yval.Item1);
        }
    }
}
