namespace RALROVO.Core.DataProcessing
{
    /// <summary>
    /// Klasse für Interpolationsberechnungen.
    /// </summary>
    public static class Interpolation
    {
        #region Demo

        /// <summary>
        /// Demo-Methode.
        /// </summary>
        /// <param name="a">a-Wert</param>
        /// <param name="b">b-Wert</param>
        /// <returns>a+b</returns>
        public static double DemoAdd(double a, double b) { return a + b; }
        #endregion
    }
}
