/*
 * Sorts terminal names by the TerminalOrder of the matching terminal in the collection given to
 * the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.IDE.NodeEditor
{
    internal class TerminalComparer : System.Collections.IComparer
    {
        TerminalCollection tc;

        public TerminalComparer(TerminalCollection tc)
        {
            this.tc = tc;
        }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Both arguments are used as string keys into the collection.
            int result = tc[x as string].TerminalOrder - tc[y as string].TerminalOrder;
            // Clamps the order difference to -1, 0 or 1; orders 5 and 2 give 3, returned as 1.
            return Math.Max(-1, Math.Min(1, result));            
        }

        #endregion
    }
}
