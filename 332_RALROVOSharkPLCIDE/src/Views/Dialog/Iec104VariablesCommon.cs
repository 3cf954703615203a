/*
 * Defines value types shared by the IEC104 variable dialogs: a node tying a line to a property and
 * a variable reference, the property kinds, and a variable definition with a type and a retain
 * flag.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog {

	public struct MappedVariableNode {
		public Int32 Line;
		public Iec104VariableProperty Property;
		public VariableModelReference VariableModelReference;
	}

	public enum Iec104VariableProperty {
		Mapped,
		CommError,
		Flags,
		Timestamp
	}

	/// <summary>
	/// Definition is sometimes specific to target name
	/// </summary>
	public struct VariableDefinition {
		public LibraryElementReference TypeRef;
		public bool Retain;
	}
}
