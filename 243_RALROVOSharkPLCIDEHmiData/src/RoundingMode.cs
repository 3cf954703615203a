namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Describes the method that should be used to round the double input value to an integer (as required for the int and uint  output values)
    /// </summary>
    public enum RoundingMode
    {
        /// <summary>
        /// Truncates the input value to the integer part, removing the fractional (decimal) part of it.
        /// </summary>
        Truncate,  
        /// <summary>
        /// Rounds the input value towards the next smaller integer value, removing the fractional (decimal) part of it.
        /// </summary>
        Floor,     
        /// <summary>
        /// Rounds the input value towards the closest integer value, according to .NET's <see cref="System.Math.Round(double)"/> method.
        /// </summary>
        Round,     
        /// <summary>
        /// Rounds the input value towards the next larger integer value, removing the fractional (decimal) part of it.
        /// </summary>
        Ceiling,   
    }
}
