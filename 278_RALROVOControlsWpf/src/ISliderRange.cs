/*
 * Maps between a slider's double scale and a domain value, exposing bounds, step and tick data.
 * The generic form adds typed bounds and conversions over a comparable struct.
 */
using System;

namespace RALROVO.Controls.Wpf
{
    public interface ISliderRange
    {
        double SliderMinimum { get; }
        double SliderMaximum { get; }
        double SliderStep { get; }

        object FromSlider(double sliderValue);
        double ToSlider(object domainValue);

        SliderTickInfo CalculateTicks();
    }

    public interface ISliderRange<T> : ISliderRange
        where T : struct, IComparable<T>
    {
        T Minimum { get; }
        T Maximum { get; }
        T Step { get; }

        /// <summary>
        /// Hides the object-returning FromSlider, so implementers supply both a typed and an object
        /// version.
        /// </summary>
        new T FromSlider(double sliderValue);
        double ToSlider(T domainValue);
    }
}
