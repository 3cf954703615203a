/*
 * Represents one named argument with an optional string value, serialized as two attributes on an
 * element whose default name is "arg". ReadFrom turns the stored name text back into an identifier
 * and uses an empty string for either attribute when it is absent.
 */
using System;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class ArgumentDefinition : ICloneable, IRalrovoSerializable
	{
		public IIdentifier Name { get; set; }
		public string Value { get; set; }

		public object Clone()
		{
			// MemberwiseClone is shallow: the clone shares the same Name identifier object.
			return MemberwiseClone();
		}

		public string DefaultName
		{
			get { return "arg"; }
		}

		public void ReadFrom(IReader reader)
		{
			var n = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "i1", string.Empty);
			Name = n.AsIdentifier(true);
			var v = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "i2", string.Empty);
			Value = v;
		}

		public Guid TypeId
		{
			get { throw new NotSupportedException(); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "i1", Name.Value);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "i2", Value);
		}
	}
}
