/*
 * Declares SSCP group settings as static property definitions with instance accessors: whether to
 * register as a group, the group id, and a read-changes-only flag. All three are keyed under
 * "Group.Sscp.Group." and default to false or zero. MatchParameterType links this group type to
 * SSCP data point parameters.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class SscpGroupParameters : GroupParameters
	{
		#region Dependency Properties

		[ItemDefinition]
		[Definition(typeof(SscpGroupParameters))]
		public static readonly PropertyDefinitionBase<bool> RegisterAsGroupProperty =
			PropertyDefinitions.DefineSimple<bool>("Group.Sscp.Group.RegisterAsGroup", false, null,
				PropertyFlags.EditableFlags);

		/// <summary>
		/// Stored as a byte, so a group id ranges from 0 to 255, with 0 as the default.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpGroupParameters))]
		public static readonly PropertyDefinitionBase<byte> RegisteredGroupIdProperty =
			PropertyDefinitions.DefineSimple<byte>("Group.Sscp.Group.GID", 0, null, PropertyFlags.EditableFlags);

		/// <summary>
		/// This definition is separate from GroupParameters.ChangesOnlyProperty. The ChangesOnly
		/// accessor below uses this one. The "Read Changes Only" editor entry is bound to
		/// this one.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpGroupParameters))]
		public static readonly PropertyDefinitionBase<bool> ReadChangesOnlyProperty =
			PropertyDefinitions.DefineSimple<bool>("Group.Sscp.Group.SscpReadChangesOnly", false, null,
				PropertyFlags.EditableFlags);

		#endregion
		

		#region ImplementedAbstractMembers of NodeParameters

		public bool RegisterAsGroup
		{
			get => RegisterAsGroupProperty.Get(this);
			set => RegisterAsGroupProperty.Set(this, value);
		}

		public byte RegisteredGroupId
		{
			get => RegisteredGroupIdProperty.Get(this);
			set => RegisteredGroupIdProperty.Set(this, value);
		}

		/// <summary>
		/// Reads and writes ReadChangesOnlyProperty, not the base
		/// GroupParameters.ChangesOnlyProperty.
		/// </summary>
		public bool ChangesOnly
		{
			get => ReadChangesOnlyProperty.Get(this);
			set => ReadChangesOnlyProperty.Set(this, value);
		}

		/// <summary>
		/// Returns the same SscpProtocol.Key as the SSCP device and data point parameter classes.
		/// </summary>
		public override Protocol DefiningProtocol => SscpProtocol.Key;

		/// <summary>
		/// Names SscpDataPointParameters as the data point parameter type that matches this group
		/// type.
		/// </summary>
		public override Type MatchParameterType => typeof(SscpDataPointParameters);

		#endregion
	}
}
