using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Exports a gadget property definition as styleable: <see cref="GadgetStyleManager"/> imports
    /// them under this contract. The metadata attributes below go beside it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class StyleablePropertyAttribute : ExportAttribute
    {
        public const string ContractName = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.StyleableProperty";

        public StyleablePropertyAttribute()
            : base(ContractName, typeof(PropertyDefinitionBase))
        {
        }
    }

    /// <summary>
    /// The gadget type ids a styleable property applies to (<see cref="IStyleablePropertyTargetMetadata"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class StyleablePropertyTargetAttribute : Attribute
    {
        public StyleablePropertyTargetAttribute(string typeId)
        {
            TypeIds = typeId;
        }

        public string TypeIds { get; private set; }
    }

    /// <summary>
    /// Keys of the value transforms a styleable property's style value goes through
    /// (<see cref="IStyleablePropertyValueTransformMetadata"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class StyleablePropertyValueTransformAttribute : Attribute
    {
        public StyleablePropertyValueTransformAttribute(string transformKey)
        {
            TransformKeys = transformKey;
        }

        public string TransformKeys { get; private set; }
    }

    /// <summary>
    /// A preview part showing a styleable property in the style editor, by priority
    /// (<see cref="IStyleablePropertyPreviewMetadata"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class StyleablePropertyPreviewAttribute : Attribute
    {
        public StyleablePropertyPreviewAttribute(Type previewPart, int priority)
        {
            PreviewParts = previewPart;
            Priorities = priority;
        }

        public Type PreviewParts { get; private set; }

        public int Priorities { get; private set; }
    }

    /// <summary>
    /// Keys of the actions run when a styleable property's value changes in a style
    /// (<see cref="IStyleablePropertyStyleValueChangedActionMetadata"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class StyleablePropertyStyleValueChangedActionAttribute : Attribute
    {
        public StyleablePropertyStyleValueChangedActionAttribute(string actionKey)
        {
            ActionKeys = actionKey;
        }

        public string ActionKeys { get; private set; }
    }
}
