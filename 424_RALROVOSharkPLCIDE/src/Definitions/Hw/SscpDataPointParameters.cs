/*
 * Declares the editable settings of an SSCP data point as static property definitions. Three of
 * them get instance accessors that read and write the value stored on this object. Each definition
 * is keyed by a "Datapoint.Sscp." string. Most default to zero; the variable reference defaults to
 * a new empty reference and the deploy tuple defaults to null.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class SscpDataPointParameters : DataPointParameters
	{
		#region Dependency Properties

		[ItemDefinition]
		[Definition(typeof(SscpDataPointParameters))]
		public static readonly PropertyDefinitionBase<uint> CommUidProperty =
			PropertyDefinitions.DefineSimple<uint>("Datapoint.Sscp.CommUid", 0, null, PropertyFlags.EditableFlags);

		[ItemDefinition]
		[Definition(typeof(SscpDataPointParameters))]
		public static readonly PropertyDefinitionBase<uint> OffsetProperty =
			PropertyDefinitions.DefineSimple<uint>("Datapoint.Sscp.Offset", 0, null, PropertyFlags.EditableFlags);


		[ItemDefinition]
		[Definition(typeof(SscpDataPointParameters))]
		public static readonly PropertyDefinitionBase<uint> LengthProperty =
			PropertyDefinitions.DefineSimple<uint>("Datapoint.Sscp.Length", 0, null, PropertyFlags.EditableFlags);

		/// <summary>
		/// The Export attribute publishes this definition under the contract name
		/// "DataPointAutogenPropertyTriggerKey", so MEF imports that ask for that name receive it.
		/// It is the only definition in this class exported this way.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpDataPointParameters))]
		[Export("DataPointAutogenPropertyTriggerKey")]
		public static readonly PropertyDefinitionBase<VariableModelReference> VariableProperty =
			PropertyDefinitions.DefineSimple<VariableModelReference>("Datapoint.Sscp.Variable", new VariableModelReference(),
				null, PropertyFlags.EditableFlags);
		/// <summary>
		/// Unlike the other definitions it has no instance accessor, defaults to null, and uses
		/// AllForCompilerFlags instead of EditableFlags. It pairs an Item with a VariableAddress.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpDataPointParameters))]
		public static readonly PropertyDefinitionBase<Tuple<Item, VariableAddress>> DataPointForDeployProperty =
			PropertyDefinitions.DefineSimple<Tuple<Item, VariableAddress>>("Datapoint.Sscp.DataPointForDeploy", null, null,
				PropertyFlags.AllForCompilerFlags);

		#endregion
		
		#region implemented abstract members of NodeParameters

		public uint CommUid
		{
			get => CommUidProperty.Get(this);
			set => CommUidProperty.Set(this, value);
		}

		public uint Offset
		{
			get => OffsetProperty.Get(this);
			set => OffsetProperty.Set(this, value);
		}

		public uint Length
		{
			get => LengthProperty.Get(this);
			set => LengthProperty.Set(this, value);
		}

		/// <summary>
		/// Ties these parameters to SscpProtocol.Key, the same key the SSCP device and group
		/// parameter classes return.
		/// </summary>
		public override Protocol DefiningProtocol => SscpProtocol.Key;

		#endregion
	}
}
