/*
 * Describes a probe on one variable of one target PLC, held as two references, and defines the
 * per-probe settings stored with it. A probe comes either from a Create overload or from a default
 * instance that ReadFrom fills. WriteTo and ReadFrom stream the variable reference first and the
 * target reference second, so the two methods must keep the same order. When the streamed target
 * reference has an empty item id, ReadFrom falls back to a separate targetPlcId attribute. The
 * accessors read through the references and yield null when a reference is null.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using static RALROVO.SharkPLC.IDE.Definitions.HistoryModel.VariableProbeProperties;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.ComileModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    //---------------------------------------------------------------------------------
    [SerializationGuid("{FBD6FCC7-E570-4A81-92A6-C485CBAFD939}")]
    public sealed class VariableProbe : Parameters
    {
        /// <summary>
        /// Namespace under which ReadFrom looks up the targetPlcId attribute when the streamed
        /// target reference is empty.
        /// </summary>
        const string SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

        /// <summary>
        /// Both references start as empty objects, so ReadFrom on a newly constructed probe has
        /// instances to fill in place.
        /// </summary>
        ItemReference m_TargetPlcRef = new ItemReference();
        VariableModelReference m_VariableRef = new VariableModelReference();

        //---------------------------------------------------------------------------------
        public VariableModelReference VariableRef => m_VariableRef;

        //---------------------------------------------------------------------------------
        public string VariableFullNameEscaped => m_VariableRef?.EnclosingGlobalOrSelfIdentifier.EscapedValue;

        //---------------------------------------------------------------------------------
        public string FieldPath => m_VariableRef?.FieldPath;

        //---------------------------------------------------------------------------------
        public string ModuleName => m_VariableRef?.ModuleName;

        //---------------------------------------------------------------------------------
        public Item TargetPlc => m_TargetPlcRef?.Element;

        //---------------------------------------------------------------------------------
        public ItemReference TargetPlcRef
        {
            get => m_TargetPlcRef;
            // Goes through DoPropertyChange with the property name, unlike the object initializers
            // in Create, which set the field directly.
            set => DoPropertyChange(ref m_TargetPlcRef, "TargetPlcRef", value);
        }

        //---------------------------------------------------------------------------------
        public VariableModel Variable => m_VariableRef?.Element;

        //---------------------------------------------------------------------------------
        public static VariableProbe Create(VariableModel model, Item targetPlc)
        {
            // Converts both models to references with GetRefSafe, while the other overloads store
            // the references they are given.
            return new VariableProbe
            {
                m_VariableRef = model.GetRefSafe(),
                m_TargetPlcRef = targetPlc.GetRefSafe()
            };
        }// Create()

        //---------------------------------------------------------------------------------
        public static VariableProbe Create(VariableModelReference varref, Item targetPlc)
        {
            return new VariableProbe
            {
                m_VariableRef = varref,
                m_TargetPlcRef = targetPlc.GetRefSafe()
            };
        }// Create()

        //---------------------------------------------------------------------------------
        public static VariableProbe Create(VariableModelReference model, ItemReference targetPlc)
        {
            // Stores the passed reference objects themselves, so the new probe shares them with
            // the caller; Clone uses this overload and therefore shares its references too.
            return new VariableProbe
            {
                m_VariableRef = model,
                m_TargetPlcRef = targetPlc
            };
        }// Create()

        //---------------------------------------------------------------------------------
        protected override void WriteTo(IWriter writer)
        {
            ((IRalrovoSerializable)m_VariableRef)?.WriteTo(writer);
            ((IRalrovoSerializable)m_TargetPlcRef)?.WriteTo(writer);
        }// WriteTo()

        //---------------------------------------------------------------------------------
        protected override void ReadFrom(IReader reader)
        {
            ((IRalrovoSerializable)m_VariableRef)?.ReadFrom(reader);
            ((IRalrovoSerializable)m_TargetPlcRef)?.ReadFrom(reader);

            // An empty ItemId after reading means the streamed reference named no target, so the
            // id is taken from the targetPlcId attribute instead. Example: if the attribute is
            // absent, it reads as string.Empty, the whitespace check fails and the empty reference
            // stays. If the attribute holds a well-formed Guid string, the field is replaced by a
            // new reference to that id.
            if (m_TargetPlcRef.ItemId == Guid.Empty)
            {
                string sTargetPlcId = reader.ReadValueAsAttribute(SerializationNamespace, "targetPlcId", string.Empty);
                Guid gTargetPlcId = m_TargetPlcRef.ItemId;

                if (!string.IsNullOrWhiteSpace(sTargetPlcId) && Guid.TryParse(sTargetPlcId, out gTargetPlcId))
                {
                    // Replaces the field with a new object rather than changing the old one, so
                    // anyone still holding the previous TargetPlcRef instance keeps the empty
                    // reference.
                    m_TargetPlcRef = ItemReference.Create(Guid.Parse(sTargetPlcId));
                }
            }
        }// ReadFrom()

        //---------------------------------------------------------------------------------
        public override object Clone() => Create(VariableRef, TargetPlcRef);
    }// class VariableProbe

    /// <summary>
    /// Static property definitions tied to VariableProbe by the Definition attribute and brought
    /// into scope above by the using static directive. Each one is registered as writeable under a
    /// name prefixed with "VariableProbe.".
    /// </summary>
    public static class VariableProbeProperties
    {
        /// <summary>
        /// The plain default is null, while the lambda builds a new empty array on each call, so no
        /// two values from it share one array instance.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableProbe))]
        public static readonly SimplePropertyDefinition<VariableProbeMetadata[]> MetadataProperty = PropertyDefinitions.DefineSimple<VariableProbeMetadata[]>("VariableProbe.Metadata", null, x => new VariableProbeMetadata[0], PropertyFlags.Writeable);

        [ItemDefinition]
        [Definition(typeof(VariableProbe))]
        public static readonly SimplePropertyDefinition<VariableProbeStateMap[]> StateMapProperty = PropertyDefinitions.DefineSimple<VariableProbeStateMap[]>("VariableProbe.StateMap", null, x => new VariableProbeStateMap[0], PropertyFlags.Writeable);

        /// <summary>
        /// Only the sampling rate is given a plain enum default and no lambda.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableProbe))]
        public static readonly SimplePropertyDefinition<SamplingRate> SamplingRateProperty = PropertyDefinitions.DefineSimple(
            "VariableProbe.SamplingRate",
            SamplingRate.AsFastAsPossible,
            flags: PropertyFlags.Writeable);

        /// <summary>
        /// Stored as a byte, so the value ranges from 0 to 255. The plain default is 0, while the
        /// lambda supplies 2.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableProbe))]
        public static readonly SimplePropertyDefinition<byte> DecimalPlacesProperty = PropertyDefinitions.DefineSimple<byte>("VariableProbe.DecimalPlaces", 0, x => 2, PropertyFlags.Writeable);
    }// VariableProbeProperties
}// namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
