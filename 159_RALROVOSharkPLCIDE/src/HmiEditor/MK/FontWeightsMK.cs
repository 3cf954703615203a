/*
 * An extra font weight that is not among the named WPF weights.
 */
using System.Windows;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK
{
    public static class FontWeightsMK
    {
        /// <summary>
        /// 350 lies between Light (300) and Normal (400).
        /// </summary>
        public static readonly FontWeight Book = FontWeight.FromOpenTypeWeight(350);
    }
}
