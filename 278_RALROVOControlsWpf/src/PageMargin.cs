/*
 * Named page margin presets, each a uniform Thickness built from a value in centimetres.
 */
namespace RALROVO.Controls.Wpf
{
    using System.Windows;

    public class PageMargin
    {
        public string Name
        {
            get; private set;
        }

        public Thickness Margin
        {
            get; private set;
        }

        public PageMargin(string name, Thickness margin)
        {
            this.Name = name;
            this.Margin = margin;
        }

        /// <summary>
        /// Static fields are initialized in textual order, so this must stay above the presets.
        /// Declared below them, it would still be zero when they are built, and every preset would
        /// get a zero margin.
        /// </summary>
        private static double cmToPointsConstant = 37.79527559055118;

        public static PageMargin None = new PageMargin("None", new Thickness(0));
        public static PageMargin Narrow = new PageMargin("Narrow", new Thickness(0.5 * cmToPointsConstant));
        public static PageMargin Normal = new PageMargin("Normal", new Thickness(1 * cmToPointsConstant));
        public static PageMargin Wide = new PageMargin("Wide", new Thickness(2 * cmToPointsConstant));
    }
}
