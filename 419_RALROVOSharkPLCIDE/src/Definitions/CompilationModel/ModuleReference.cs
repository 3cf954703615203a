/*
 * Serializable parameter set that names one module by the string ModuleRef, which is stored as a
 * single attribute and is the sole basis for equality and hashing.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	using System;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
	using RALROVO.Core.Gettext;
	using RALROVO.Core.Persistence.Serialization;

	[SerializationGuid("67FA502D-AC20-4b77-A77C-8BCFEC0B6847")]
	public sealed class ModuleReference : Parameters, IEquatable<ModuleReference>
	{
		protected override void ReadFrom(IReader reader)
		{
			// A missing attribute yields an empty string, which matches the field's initial value.
			ModuleRef = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "module", String.Empty);
		}

		protected override void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "module", ModuleRef);
		}
		public override Object Clone()
		{
			return (ModuleReference)base.Clone();
		}

		public override bool Equals(Object obj)
		{
			return Equals(obj as ModuleReference);
		}

		public override int GetHashCode()
		{
			return ModuleRef.GetHashCode();
		}

		/// <summary>
		/// Two references are equal only when their module strings match exactly, which is
		/// consistent with the hash taken from the same string.
		/// </summary>
		public bool Equals(ModuleReference other)
		{
			return other != null
				   && other.ModuleRef == ModuleRef;
		}
		public String ModuleRef = String.Empty;
	}
}
