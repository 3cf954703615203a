/*
 * Orders BaseElement instances by MinTs and breaks ties with MaxGt. A null sorts before any
 * non-null element, and two nulls compare equal. Default is a shared instance because the comparer
 * holds no state.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class BaseElementTimeComparer : IComparer<BaseElement> {
        internal static readonly BaseElementTimeComparer Default = new BaseElementTimeComparer();

        public int Compare(BaseElement x, BaseElement y) {
            if (x == null && y == null) {
                return 0;
            }
            if (x == null) {
                return -1;
            }
            if (y == null) {
                return 1;
            }
            int res = DateTime.Compare(x.MinTs, y.MinTs);
            if (res != 0) {
                return res;
            }
            return DateTime.Compare(x.MaxGt, y.MaxGt);
        }
    }
}
