/*
 * Orders BaseVariable instances by InnerId using String.Compare, which is culture-sensitive. A
 * null sorts before any non-null value, and two nulls are equal. Default is a shared, stateless
 * instance.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class BaseVariableIdComparer : IComparer<BaseVariable> {
        internal static readonly BaseVariableIdComparer Default = new BaseVariableIdComparer();

        public int Compare(BaseVariable x, BaseVariable y) {
            if (x == null && y == null) {
                return 0;
            }
            if (x == null) {
                return -1;
            }
            if (y == null) {
                return 1;
            }
            return String.Compare(x.InnerId, y.InnerId);
        }
    }
}
