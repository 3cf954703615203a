/*
 * Two equality comparers for FbdNode, each with a shared Current instance. One matches nodes on
 * variable reference, call and field definition together; the other matches on field definition
 * alone, compared by FieldComparer.
 */
using System.Collections.Generic;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel {
    public class FbdNodeDeclarationComparer : IEqualityComparer<FbdNode> {
        public static readonly FbdNodeDeclarationComparer Current = new FbdNodeDeclarationComparer();

        public bool Equals(FbdNode x, FbdNode y) {
            return EqualityComparer(x.VariableRef, y.VariableRef) &&
                   EqualityComparer(x.Call, y.Call) &&
                   FieldComparer.Current.Equals(x.FieldDef, y.FieldDef);
        }

        public int GetHashCode(FbdNode obj) {
            // XOR of the three part hashes, with a null part counting as 0. Equal parts give equal
            // hashes, so this agrees with Equals.
            return GetHashIfNotNull(obj.Call) ^
                   FieldComparer.Current.GetHashCode(obj.FieldDef) ^
                   GetHashIfNotNull(obj.VariableRef);
        }

        private int GetHashIfNotNull(object o) {
            return o != null ? o.GetHashCode() : 0;
        }

        private bool EqualityComparer(object o, object b) {
            // Two nulls match, and a null never matches a non-null; otherwise the hash codes must
            // agree before Equals is called.
            return (o == null && b == null) ||
                   (o != null && b != null && o.GetHashCode() == b.GetHashCode() && o.Equals(b));
        }
    }

    public class FbdNodeFieldComparer : IEqualityComparer<FbdNode> {
        public static readonly FbdNodeFieldComparer Current = new FbdNodeFieldComparer();

        public bool Equals(FbdNode x, FbdNode y) {
            return FieldComparer.Current.Equals(x.FieldDef, y.FieldDef);
        }

        public int GetHashCode(FbdNode obj) {
            return FieldComparer.Current.GetHashCode(obj.FieldDef);
        }
    }
}
