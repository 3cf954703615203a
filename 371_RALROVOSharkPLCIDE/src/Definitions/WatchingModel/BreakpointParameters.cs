/*
 * Holds a breakpoint's enabled flag and execution address as a value that outside code cannot
 * change; changes go through a builder. Build starts either from defaults (disabled, 0:0) or from
 * a memberwise copy of an existing value. The caller sets any of the builder's nullable
 * properties, and GetResult writes only the set ones onto the copy.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

#pragma warning disable 659 //overrides GetHashCode but does not override Equals
#pragma warning disable 660 //defines == or != operator but does not override Equals(object o)

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
	using System;
	using System.Diagnostics;

	using Core.Extensions;

	[DebuggerDisplay("enabled = {Enabled}, exec = {ExecUid}, offset = {Offset}, params = {CurrentParameters}")]
	public sealed class BreakpointParameters : IEquatable<BreakpointParameters>
	{
		public bool Enabled { get; private set; }

		public uint ExecUid { get; private set; }

		public uint ExecOffset { get; private set; }

		public static BreakpointParametersBuilder Build()
			=> new BreakpointParametersBuilder(new BreakpointParameters());

		public static BreakpointParametersBuilder Build(BreakpointParameters modify)
			=> new BreakpointParametersBuilder(modify);

		BreakpointParameters()
		{ }

		public override bool Equals(object obj)
		{
			return Equals(obj as BreakpointParameters);
		}

		public override int GetHashCode()
		{
			return Enabled.GetHashCode() 
				^ ExecUid.GetHashCode()
				^ ExecOffset.GetHashCode();
		}

		public override string ToString()
		{
			return $"{(Enabled ? "enabled" : "disabled")}, adr = {ExecUid}:{ExecOffset}";
		}

		public bool Equals(BreakpointParameters other)
		{
			return ReferenceEquals(other, this) || !ReferenceEquals(other, null)
				&& other.Enabled == Enabled
				&& other.ExecUid == ExecUid
				&& other.ExecOffset == ExecOffset;
		}

		public sealed class BreakpointParametersBuilder
		{
			BreakpointParameters m_Result;

			public bool? Enabled { get; set; }
			public uint? ExecUid { get; set; }
			public uint? ExecOffset { get; set; }

			internal BreakpointParametersBuilder(BreakpointParameters parameters)
			{
				// The copy lets GetResult write its fields without touching the instance passed
				// in, which stays valid wherever it is already held.
				m_Result = (BreakpointParameters)parameters.MemberwiseClone();
			}

			internal BreakpointParametersBuilder()
			{
				m_Result = new BreakpointParameters();
			}

			public BreakpointParametersBuilder Set(Action<BreakpointParametersBuilder> a)
			{
				a(this);
				return this;
			}

			public BreakpointParameters GetResult()
			{
				var result = m_Result;

				// Unset properties keep the copied value. Building from "enabled, adr = 5:12" with
				// only Enabled = false yields "disabled, adr = 5:12".
				result.Enabled = Enabled ?? result.Enabled;
				result.ExecOffset = ExecOffset ?? result.ExecOffset;
				result.ExecUid = ExecUid ?? result.ExecUid;

				// The builder gives up its result here, so each builder serves a single GetResult
				// call.
				m_Result = null;
				return result;
			}
		}
	}
}
