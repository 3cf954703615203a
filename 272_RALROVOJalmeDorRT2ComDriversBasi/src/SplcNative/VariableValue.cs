using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc;
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    /// <summary>
    /// struktura hodnoty promene ulozene v interni pameti driveru
    /// </summary>
    internal struct VariableValue
    {

        /// <summary>
        /// Same layout as the Splc cache entry, reusing its ValueQuality and VariableType.
        /// </summary>
        internal DateTime Timestamp;
        internal ValueQuality Quality;
        internal VariableType VarType;
        internal object Value;


    }
}
