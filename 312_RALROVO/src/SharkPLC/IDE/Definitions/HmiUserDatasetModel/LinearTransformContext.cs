/*
 * Holds the gain and offset of a linear transform as change-notifying values and converts them
 * into LinearTransformArgs, with gain as K and offset as Q. The two values are exposed to the
 * property grid through static temporary property definitions. Their target is a TransformContext
 * whose TransformArgsContext is this object, not this object itself. Each definition's setter
 * writes through the property and then publishes a property-changed event for the owning context.
 */
#region Using Directives

using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// Represents the context for a <see cref="LinearTransformArgs"/> instance.
/// </summary>
public sealed class LinearTransformContext : PropertyChangedNotifierBase, ITransformArgsContext
{
    /// <summary>
    /// The defaults 1 and 0 are the same values TransformContext.CreateContext passes when it
    /// builds a linear context.
    /// </summary>
    public LinearTransformContext(double gain = 1, double offset = 0)
    {
        m_Gain = gain;
        m_Offset = offset;
    }
    
    #region X Properties

    private double m_Gain;
    public double Gain
    {
        get => m_Gain;
        set => ChangeProperty(ref m_Gain, value, nameof(Gain));
    }

    #endregion

    #region X Property Change Notification

    /// <summary>
    /// The getter and setter cast target.TransformArgsContext to LinearTransformContext, so they
    /// only work while the target's transform kind has produced a linear context; any other context
    /// makes the cast throw InvalidCastException.
    /// </summary>
    public static readonly TemporaryPropertyDefinition<double, TransformContext> GainProperty =
        new TemporaryPropertyDefinition<double, TransformContext>(
            "Temporary.Transform.Linear.Gain",
            target => ((LinearTransformContext)target.TransformArgsContext).Gain,
            (target, value) =>
            {
                ((LinearTransformContext)target.TransformArgsContext).Gain = value;
                // The event carries the owning TransformContext paired with this definition, and
                // is published only after the new value is stored.
                ApplicationEvents.PropertyChangedEvent.Publish((target, GainProperty));
            }
        );

    #endregion

    #region X Other Properties

    private double m_Offset;
    public double Offset
    {
        get => m_Offset;
        set => ChangeProperty(ref m_Offset, value, nameof(Offset));
    }

    public static readonly TemporaryPropertyDefinition<double, TransformContext> OffsetProperty =
        new TemporaryPropertyDefinition<double, TransformContext>(
            "Temporary.Transform.Linear.Offset",
            target => ((LinearTransformContext)target.TransformArgsContext).Offset,
            (target, value) =>
            {
                ((LinearTransformContext)target.TransformArgsContext).Offset = value;
                ApplicationEvents.PropertyChangedEvent.Publish((target, OffsetProperty));
            }
        );
    #endregion

    #region X Virtual Properties

    /// <summary>
    /// The array is static, so every instance returns the same collection with Gain before Offset;
    /// TransformContext appends it after its own properties.
    /// </summary>
    private static readonly PropertyDefinitionBase[] s_Properties =
    {
        GainProperty,
        OffsetProperty,
    };

    public System.Collections.Generic.IEnumerable<PropertyDefinitionBase> VirtualProperties => s_Properties;

    #endregion

    #region X Converson

    /// <summary>
    /// The values are copied at call time, so later edits do not change returned args; gain 2 and
    /// offset 5 give K = 2 and Q = 5.
    /// </summary>
    public TransformArgsBase Args()
    {
        return new LinearTransformArgs
        {
            K = Gain,
            Q = Offset,
        };
    }

    #endregion
}
