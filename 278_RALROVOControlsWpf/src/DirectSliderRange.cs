using System;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf;

/// <summary>
/// A slider range with direct data conversions.
/// </summary>
public sealed class DirectSliderRange<T> : ISliderRange<T> where T : struct, IComparable<T>
{
    private readonly Func<T, double> m_ToDouble;
    private readonly Func<double, T> m_FromDouble;

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectSliderRange{T}"/> class.
    /// </summary>
    /// <param name="minimum">The minimum.</param>
    /// <param name="maximum">The maximum.</param>
    /// <param name="step">The step.</param>
    /// <param name="toDouble">To double conversion.</param>
    /// <param name="fromDouble">From double conversion.</param>
    public DirectSliderRange(T minimum, T maximum, T step, Func<T, double> toDouble, Func<double, T> fromDouble)
    {
        m_ToDouble = toDouble;
        m_FromDouble = fromDouble;
            
        Minimum = minimum;
        Maximum = maximum;
        Step = step;

        SliderMinimum = m_ToDouble(minimum);
        SliderMaximum = m_ToDouble(maximum);
        SliderStep = m_ToDouble(step);
    }

    /// <summary>
    /// Gets the minimum.
    /// </summary>
    /// <value>
    /// The minimum.
    /// </value>
    public T Minimum { get; }

    /// <summary>
    /// Gets the maximum.
    /// </summary>
    /// <value>
    /// The maximum.
    /// </value>
    public T Maximum { get; }

    /// <summary>
    /// Gets the step.
    /// </summary>
    /// <value>
    /// The step.
    /// </value>
    public T Step { get; }

    /// <summary>
    /// Gets the slider minimum.
    /// </summary>
    /// <value>
    /// The slider minimum.
    /// </value>
    public double SliderMinimum { get; }

    /// <summary>
    /// Gets the slider maximum.
    /// </summary>
    /// <value>
    /// The slider maximum.
    /// </value>
    public double SliderMaximum { get; }

    /// <summary>
    /// Gets the slider step.
    /// </summary>
    /// <value>
    /// The slider step.
    /// </value>
    public double SliderStep { get; }

    /// <summary>
    /// Convert the provided value <paramref name="sliderValue"/> to the domain value.
    /// </summary>
    /// <param name="sliderValue">The slider value to convert.</param>
    /// <returns>The domain value.</returns>
    public T FromSlider(double sliderValue)
    {
        // No clamping or rounding happens here; the range of the result depends on fromDouble.
        return m_FromDouble(sliderValue);
    }

    /// <summary>
    /// Convert the provided value <paramref name="domainValue"/> to the slider value.
    /// </summary>
    /// <param name="domainValue">The domain value to convert.</param>
    /// <returns>The slide value.</returns>
    public double ToSlider(T domainValue)
    {
        return m_ToDouble(domainValue);
    }
        
    /// <summary>
    /// Convert the provided value <paramref name="sliderValue"/> to the domain value.
    /// </summary>
    /// <param name="sliderValue">The slider value to convert.</param>
    /// <returns>The domain value.</returns>
    object ISliderRange.FromSlider(double sliderValue)
    {
        return FromSlider(sliderValue);
    }

    /// <summary>
    /// Convert the provided value <paramref name="domainValue"/> to the slider value.
    /// </summary>
    /// <param name="domainValue">The domain value to convert.</param>
    /// <returns>The slide value.</returns>
    double ISliderRange.ToSlider(object domainValue)
    {
        // Throws InvalidCastException when the object is not a boxed T, for example an int given
        // to a double range.
        return ToSlider((T)domainValue);
    }

    /// <summary>
    /// Calculates the ticks of this slider range.
    /// </summary>
    /// <returns>The slider ticks.</returns>
    public SliderTickInfo CalculateTicks()
    {
        // 1e-9 is the tolerance passed to the tick generator for comparing slider values.
        return SliderTickGenerator.Calculate(SliderMinimum, SliderMaximum, SliderStep, 1e-9);
    }
}
