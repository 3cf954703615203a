/*
 * Compares two TPGItem objects on their bool, double and int64 values, returning 0 when all three
 * match and -1 for every other pair, including any argument that is not a TPGItem.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
    using System.Collections;

    public class TPGComparer : IComparer {


        public int Compare(object x, object y) {
            if (x is TPGItem && y is TPGItem) {
                TPGItem t1 = (TPGItem) x;
                TPGItem t2 = (TPGItem) y;
                if (t1.BoolValue == t2.BoolValue &&
                    t1.DoubleValue == t2.DoubleValue && t1.Int64Value == t2.Int64Value) {
                    return 0;
                }
            }
            return -1;
        }
    }
}
