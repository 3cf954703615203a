using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
    /// <summary>
    /// struktura hodnoty promene ulozene v interni pameti driveru
    /// </summary>
    internal struct VariableValue
    {

        /// <summary>
        /// Quality and VarType describe Value; Value is boxed, so its runtime type should agree
        /// with VarType.
        /// </summary>
        internal DateTime Timestamp;
        internal ValueQuality Quality;
        internal VariableType VarType;
        internal object Value;

    }
}
