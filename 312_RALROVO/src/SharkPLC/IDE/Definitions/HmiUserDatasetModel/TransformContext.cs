/*
 * Edits the parameters of a transform type: its underlying type, its transform kind and an args
 * context specific to that kind. The args context contributes its own properties. When
 * TransformKind changes, OnPropertyChanged builds a new args context through CreateContext and
 * raises a change for VirtualProperties. The property list is this class's two properties followed
 * by those of the current args context. An instance starts either from defaults (Int16 underlying
 * type, linear args) or from the values of an existing TransformTypeParameters.
 */
#region Using Directives

using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// Represents the context of the type parameters for a <see cref="TransformTypeParameters"/> instance.
/// </summary>
public class TransformContext : TypeParametersContext
{
    #region X Constructor

    public TransformContext(TransformKind type = TransformKind.LinearTransform)
    {
        // The field is written directly, so no change notification is raised while the object is
        // being built.
        m_UnderlyingType = new TypeReference(NativeTypeNode.Int16);
        TransformArgsContext = CreateContext(type);
    }

    public TransformContext(TransformTypeParameters parameters)
    {
        // TransformKind is set before TransformArgsContext, so any args context created for the
        // kind change is replaced by the next line, which keeps the stored args values.
        UnderlyingType = parameters.UnderlyingType;
        TransformKind = parameters.TransformKind;
        TransformArgsContext = parameters.TransformArgs.Context();
    }

    #endregion

    #region X Factory

    /// <summary>
    /// Only LinearTransform is handled; every other kind throws, including when TransformKind is
    /// changed to it.
    /// </summary>
    private static ITransformArgsContext CreateContext(TransformKind type)
    {
        if (type == TransformKind.LinearTransform) return new LinearTransformContext(1, 0);
        throw RALROVO.Core.Utility.Exceptions.UnhandledEnumValue(nameof(type), type, "Unhandled enum value");
    }

    #endregion

    #region X Properties

    private TypeReference m_UnderlyingType;
    public TypeReference UnderlyingType
    {
        get => m_UnderlyingType;
        set => ChangeProperty(ref m_UnderlyingType, value, nameof(UnderlyingType));
    }

    #endregion

    #region X Property Change Notification

    public static readonly TemporaryPropertyDefinition<TypeReference, TransformContext> UnderlyingTypeProperty =
        new TemporaryPropertyDefinition<TypeReference, TransformContext>(
            "Temporary.Transform.UnderlyingType",
            target => target.UnderlyingType,
            (target, value) =>
            {
                target.UnderlyingType = value;
                // The event is published only after the new value is stored through the notifying
                // setter.
                ApplicationEvents.PropertyChangedEvent.Publish((target, UnderlyingTypeProperty));
            }
        );

    #endregion

    #region Temporary Properties

    private TransformKind m_TransformKind;
    public TransformKind TransformKind
    {
        get => m_TransformKind;
        set => ChangeProperty(ref m_TransformKind, value, nameof(TransformKind));
    }

    private ITransformArgsContext m_TransformArgsContext;
    public ITransformArgsContext TransformArgsContext
    {
        get => m_TransformArgsContext;
        // The setter is private, so only the constructors and a TransformKind change replace the
        // args context.
        private set => ChangeProperty(ref m_TransformArgsContext, value, nameof(TransformArgsContext));
    }

    public static readonly TemporaryPropertyDefinition<TransformKind, TransformContext> TransformKindProperty =
        new TemporaryPropertyDefinition<TransformKind, TransformContext>(
            "Temporary.Transform.TransformType",
            target => target.TransformKind,
            (target, value) =>
            {
                target.TransformKind = value;
                ApplicationEvents.PropertyChangedEvent.Publish((target, TransformKindProperty));
            }
        );

    #endregion

    #region X Virtual Properties

    private static readonly PropertyDefinitionBase[] s_Properties =
    {
        UnderlyingTypeProperty,
        TransformKindProperty,
    };

    /// <summary>
    /// Concat builds a new sequence on each call, so TypeParametersContext's ReferenceEquals check
    /// never matches two TransformContexts and a multi-selection goes through the set intersection.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<PropertyDefinitionBase> VirtualProperties =>
        s_Properties.Concat(TransformArgsContext?.VirtualProperties);

    #endregion

    #region X Property Change Notification

    /// <summary>
    /// Only a TransformKind change triggers extra work here; other property names pass through
    /// without action.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
        switch (propertyName)
        {
            case nameof(TransformKind):
                TransformArgsContext = CreateContext(m_TransformKind);
                // VirtualProperties is computed rather than stored, so this explicit notification
                // is what tells listeners that the property list changed along with the new args
                // context.
                RaisePropertyChanged("VirtualProperties");
                break;
        }
    }

    #endregion
}
