/*
 * Edits whether a struct has a fixed size and what that size is, using -1 to mean no fixed size.
 * Setting IsFixedSize keeps the two values consistent. Turning it on when no size is set gives a
 * size of 1, and turning it off resets the size to -1. Both values appear in the property grid as
 * temporary properties whose delegates accept any object but act only on a StructContext.
 */
#region Using Directives

using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// Represents the context of struct type parameters.
/// </summary>
public class StructContext : TypeParametersContext
{
    #region X Properties

    /// <summary>
    /// -1 is the sentinel for "no fixed size"; the IsFixedSize setter tests for it and writes it
    /// back when fixed sizing is turned off.
    /// </summary>
    private int m_FixedSize = -1;
    public int FixedSize
    {
        get => m_FixedSize;
        set
        {
            DoPropertyChange(ref m_FixedSize, FixedSizeChange, value);
        }
    }

    #endregion

    #region X Property Change Notification

    public static readonly TemporaryPropertyDefinition<int, object> FixedSizeProperty =
        new TemporaryPropertyDefinition<int, object>(
            "Temporary.Struct.FixedSize",
            target =>
            {
                // A target that is not a StructContext reads as -1, the same value as no fixed
                // size.
                if (target is StructContext context)
                {
                    return context.FixedSize;
                }

                return -1;
            },
            (target, value) =>
            {
                if (target is StructContext context)
                {
                    context.FixedSize = value;
                    // The event is raised only for StructContext targets; other targets are
                    // ignored without error.
                    ApplicationEvents.PropertyChangedEvent.Publish((context, FixedSizeProperty));
                }
            }
        );

    private const string FixedSizeChange = nameof(FixedSize);

    #endregion

    #region X Other Properties

    private bool m_IsFixedSize;
    public bool IsFixedSize
    {
        get => m_IsFixedSize;
        set
        {
            // wasFixed records whether the new value differs from the stored one, and must be
            // computed before ChangeProperty overwrites the field.
            bool wasFixed = m_IsFixedSize != value;
            ChangeProperty(ref m_IsFixedSize, value, nameof(IsFixedSize));
            if (wasFixed)
            {
                // Setting true with size -1 sets FixedSize to 1, and setting false with size 8
                // resets it to -1; setting true when the size is already 8 keeps 8.
                if (m_IsFixedSize && m_FixedSize == -1) FixedSize = 1;
                else if (!m_IsFixedSize && m_FixedSize != -1) FixedSize = -1;
            }
        }
    }

    /// <summary>
    /// A target that is not a StructContext reads as false.
    /// </summary>
    public static readonly TemporaryPropertyDefinition<bool, object> IsFixedSizeProperty =
        new TemporaryPropertyDefinition<bool, object>(
            "Temporary.Struct.IsFixedSize",
            target =>
                target is StructContext context &&
                context.IsFixedSize,
            (target, value) =>
            {
                if (target is StructContext context)
                {
                    context.IsFixedSize = value;
                    ApplicationEvents.PropertyChangedEvent.Publish((context, IsFixedSizeProperty));
                }
            }
        );

    #endregion

    #region X Virtual Properties

    /// <summary>
    /// IsFixedSize is listed before FixedSize; the array is shared by all instances.
    /// </summary>
    private static readonly PropertyDefinitionBase[] s_Properties =
    {
        IsFixedSizeProperty,
        FixedSizeProperty,
    };

    public override System.Collections.Generic.IEnumerable<PropertyDefinitionBase> VirtualProperties => s_Properties;

    #endregion
}
