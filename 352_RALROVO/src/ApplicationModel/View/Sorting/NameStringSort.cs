using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Text.RegularExpressions;
using System.Linq;

namespace RALROVO.ApplicationModel.View.Sorting
{
    /// <summary>
    /// A sort methode for strings; this implementation should ensure that strings like "Test9" will be sorted before "Test10" and "Test49" will sort after "Test8"
    /// It also tries to sort array indicies so that "Test[1,9]" will come before "Test[1,13]", which will come before "Test[1,14,3]".
    /// </summary>
    public class NameStringSort : ValueSortBase<string>
    {
        public NameStringSort(Func<object, Tuple<string, bool>> valueGetter) : base(valueGetter)
        {
        }

        // The form 424's grids use, the value and whether the row has it as a value tuple
        public NameStringSort(Func<object, (string, bool)> valueGetter)
            : this(x => { var v = valueGetter(x); return Tuple.Create(v.Item1, v.Item2); })
        {
        }

        public NameStringSort(PropertyDefinitionBase<string> valueProperty) : base(valueProperty)
        {
        }

        /// <summary>
        /// Matches the first bracket group of comma-separated integers. "Test[1,14,3]" captures
        /// "1,14,3".
        /// </summary>
        private static readonly Regex m_ArrayRegex = new Regex(@"\[((?:[0-9]+,)*(?:[0-9]+))\]");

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

            var xvalString = xval.Item1;
            var yvalString = yval.Item1;

            // Check if both items contain array structures
            var xproc = m_ArrayRegex.Match(xvalString);
            if (xproc.Success)
            {
                var yproc = m_ArrayRegex.Match(yvalString);
                if (yproc.Success)
                {
                    // Int32.Parse throws OverflowException for indices above int.MaxValue.
                    var xprocvals = xproc.Groups[1].Value.Split(',').Select(v => Int32.Parse(v)).ToList();
                    var yprocvals = yproc.Groups[1].Value.Split(',').Select(v => Int32.Parse(v)).ToList();
                    // at least one array entry
                    int l = Math.Min(xprocvals.Count, yprocvals.Count);
                    for (int i = 0; i < l; i++)
                    {
                        int telum = xprocvals[i].CompareTo(yprocvals[i]);
                        if (telum != 0)
                            return telum;
                    }

                    // Equal indices fall back to comparing the whole names.
                    if (xprocvals.Count == yprocvals.Count)
                        return NameStringSortComparer.Compare(xvalString, yvalString);
                    if (xprocvals.Count < yprocvals.Count)
                        return -1;
                    return 1;
                }
            }            

            // Contains no array structures
            return NameStringSortComparer.Compare(xvalString, yvalString);
        }
    }
}
