/*
 * Treats two analog buttons as equal when their Text strings and Values match, and shares one
 * Instance.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions
{
    public class ScadaAnalogButtonComparer : IEqualityComparer<AnalogButton>
    {
        public static readonly ScadaAnalogButtonComparer Instance = new ScadaAnalogButtonComparer();

        public bool Equals(AnalogButton x, AnalogButton y)
        {
            return string.Equals(x.Text, y.Text) && x.Value == y.Value;
        }

        public int GetHashCode(AnalogButton obj)
        {
            // Text must be non-null here, unlike in Equals.
            return obj.Text.GetHashCode() ^ obj.Value.GetHashCode();
        }
    }
}
