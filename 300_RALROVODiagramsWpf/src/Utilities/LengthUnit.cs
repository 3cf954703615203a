using System;
using System.Linq;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary>
    /// Represents a lenght unit containing a factor to convert from mm to the specific length unit.
    /// </summary>
    public class LengthUnit
    {
        private string m_Name;
        private string m_Mark;
        /// <summary>
        /// This is the number of millimetres in one unit. It must be non-zero, because Convert
        /// divides by the target's ratio.
        /// </summary>
        private double m_ConvRatio;

        public String Name
        {
            get { return m_Name; }
            private set { m_Name = value; }
        }
        public String Mark
        {
            get { return m_Mark; }
            private set { m_Mark = value; }
        }
        public double ConvRatio
        {
            get { return m_ConvRatio; }
            private set { m_ConvRatio = value; }
        }
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public static Double Convert(double value, LengthUnit from, LengthUnit to)
        {
            // Convert through millimetres: multiply by the source ratio, then divide by the target
            // ratio. For example, 1 inch to pixels is 1 * 25.4 / (25.4 / 96) = 96.
            return value * from.ConvRatio / to.ConvRatio;
        }

        #region predefined units

        /// <summary>
        /// A mm represents the basis for any ratio in the lenght unit system. (device independend unit of measurement)
        /// </summary>
        public readonly static LengthUnit Millimeter = new LengthUnit("Millimeter", "mm", 1.0d);
        /// <summary>
        /// Inch
        /// </summary>
        public readonly static LengthUnit Inch = new LengthUnit("Inch", "inch", 25.4d);
        /// <summary>
        /// The meter
        /// </summary>
        public readonly static LengthUnit Meter = new LengthUnit("Meter", "m", 1000.0d);
        /// <summary> 
        /// Pixel as used in Wpf/Xaml (eg. the Visual.UnitSize)
        /// </summary>
        public readonly static LengthUnit Pixel = new LengthUnit("Pixel", "pix", 25.4d / 96.0d);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LengthUnit"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="mark">The mark.</param>
        /// <param name="convRatio">The conv ratio.</param>
        private LengthUnit(string name, string mark, double convRatio)
        {
            Name = name;
            Mark = mark;
            ConvRatio = convRatio;
        }
    }

    /// <summary>
    /// Extension Methods to the LengthUnit structure
    /// </summary>
    public static class LengthUnitExtension
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public static double Convert(this double value, LengthUnit from, LengthUnit to)
        {
            // This gives the same result as LengthUnit.Convert, so a change to one should be made
            // to the other as well.
            return (value * from.ConvRatio / to.ConvRatio);
        }
    }
}
