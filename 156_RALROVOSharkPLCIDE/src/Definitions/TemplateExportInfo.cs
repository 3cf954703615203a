using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Core.Utility.FileSync;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// A descriptor property definition.
    /// </summary>
    public static class TemplateExportInfoProperties
    {
        #region Properties


        /// <summary>
        /// Reference to the exported template.
        /// </summary>
        [ItemDefinition, Definition(typeof(TemplateExportInfo))]
        public static readonly PropertyDefinitionBase<ItemReference> TemplateReference = PropertyDefinitions.DefineSimple(
            "TemplateExportInfoProperties.TemplateReference",
            (ItemReference)null,
            null,
            PropertyFlags.EditableByUser | PropertyFlags.Serialized);


        #endregion
    }
    /// <summary>
    /// A descriptor of a template to be exported.
    /// </summary>
    [SerializationGuidAttribute("{5BBE43B9-F014-44FE-A8DB-8FEFCE3E9DC9}")]
    public class TemplateExportInfo : PropertyChangedNotifierBase, IExposedChangedNotificationMethod, IRalrovoSerializable
    {
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public ItemReference TemplateReference
        {
            get { return TemplateExportInfoProperties.TemplateReference.Get(this); }
            set { TemplateExportInfoProperties.TemplateReference.Set(this, value); }
        }
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public Item Template
        {
            // Returns null while the reference cannot be resolved, so callers must handle a
            // missing template even when a reference is stored.
            get { var v = TemplateReference; return (v != null && v.IsResolved) ? v.Element : null; }
            // Assigning null clears the stored reference instead of keeping a reference to
            // nothing.
            set { TemplateReference = (value == null) ? null : value.GetRef(); }
        }

        #region Constructors

        /// <summary>
        /// Constructs the object.
        /// </summary>
        public TemplateExportInfo() { }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="other">An object to copy props from.</param>
        public TemplateExportInfo(TemplateExportInfo other)
        {
            // A null source leaves the object at its defaults instead of throwing, the same result
            // as the parameterless constructor.
            if (other != null)
                Factory.Current.DeepInto(other, this);
        }

        #endregion

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public string DefaultName
        {
            // The full type name is used as the default name, so every instance reports the same
            // name.
            get { return GetType().FullName; }
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public Guid TypeId
        {
            // Taken from the SerializationGuidAttribute on the runtime type, so a subclass must
            // carry its own attribute.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            // Nothing to be done here. All properties are serialized automatically.
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            // Nothing to be done here. All properties are serialized automatically.
        }
        /// <summary>
        /// Explicit implementation that forwards to the protected base method, letting the property
        /// definitions raise change notifications on this object.
        /// </summary>
        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
