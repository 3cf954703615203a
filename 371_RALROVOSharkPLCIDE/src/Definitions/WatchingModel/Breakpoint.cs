/*
 * Represents a breakpoint whose identity is its controller, code unit and line. Its enabled state
 * and execution address live in a replaceable BreakpointParameters value, which raises a change
 * notification when set. Instances come only from the internal Create factory, and the identity
 * members cannot change after creation.
 */
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

#pragma warning disable 659 //overrides GetHashCode but does not override Equals
#pragma warning disable 660 //defines == or != operator but does not override Equals(object o)

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	using ApplicationModel;
	using ApplicationModel.Infrastructure.Document;
	using ApplicationModel.Lookup;

	using Core.Extensions;
	using Core.Utility;

	using SharkPLC.IDE.Definitions.ControllerModel;
	using SharkPLC.IDE.Definitions.SolutionModel;

	[DebuggerDisplay("ctrl = {ControllerRef}, cu = {CodeUnitRef}, line = {Line}, params = {CurrentParameters}")]
	public sealed class Breakpoint : PropertyChangedNotifierBase, IEquatable<Breakpoint>
	{
		public ItemReference ControllerRef { get; private set; }
		public ItemReference CodeUnitRef { get; private set; }
		public int Line { get; private set; }

		internal LookupBase Lookup { get; set; }

		BreakpointParameters m_CurrentParameters;
		public BreakpointParameters CurrentParameters
		{
			get => m_CurrentParameters;
			// Parameters are left out of Equals and GetHashCode, so replacing them keeps the
			// breakpoint's place in sets and dictionaries.
			internal set => DoPropertyChange(ref m_CurrentParameters, nameof(CurrentParameters), value);
		}

		internal static Breakpoint Create(ItemReference ctrl, ItemReference codeUnit, int line)
			=> new Breakpoint(){ControllerRef = ctrl, CodeUnitRef = codeUnit, Line = line };

		Breakpoint() 
		{
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Breakpoint);
		}

		public override int GetHashCode()
		{
			// Combines exactly the three fields Equals compares, and needs ControllerRef and
			// CodeUnitRef to be non-null.
			return ControllerRef.GetHashCode()
				^ CodeUnitRef.GetHashCode()
				^ Line.GetHashCode();
		}

		public override string ToString()
		{
			return $"{ControllerRef}, {CodeUnitRef}, {Line}, {CurrentParameters}";
		}

		public bool Equals(Breakpoint other)
		{
			return ReferenceEquals(other, this) || !ReferenceEquals(other, null)
				&& EqualityComparer<ItemReference>.Default.Equals(other.CodeUnitRef, CodeUnitRef)
				&& EqualityComparer<ItemReference>.Default.Equals(other.ControllerRef, ControllerRef)
				&& other.Line == Line;
		}

	}
}
