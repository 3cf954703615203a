/*
 * Describes a transformation given by a library element reference, together with default arguments
 * for it; a null reference means the identity transformation. Arguments come from a function
 * block's variables, from a caller's array, or from serialized data. Clone and the array
 * constructor copy the arguments one by one. Equality and hashing look only at the transformation
 * reference, never at the arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class TransformParameters : ApplicationModel.Infrastructure.Document.Parameters, IEquatable<TransformParameters>
	{
		public TransformParameters()
		{
			// The shared empty array keeps DefaultArguments non-null when no arguments apply.
			DefaultArguments = m_EmptyArguments;
		}

		public TransformParameters(Definitions.CodeModel.LibraryElementReference transformation)
		{
			Transformation = transformation;
			DefaultArguments = m_EmptyArguments;
			// Only function blocks yield arguments: their own variables come first, then each
			// ancestor's along the SuperBlock chain. For example, B extending A gives B's
			// variables followed by A's, each with a null value.
			if (transformation.Element is STLib.FunctionBlockType functionBlockType)
			{
				System.Collections.Generic.IEnumerable<STLib.Variable> variables = functionBlockType.Variables;
				for (STLib.FunctionBlockType fb1 = functionBlockType.SuperBlock; fb1 != null; fb1 = fb1.SuperBlock)
				{
					variables = variables.Concat(fb1.Variables);
				}
				DefaultArguments = variables.Select(v => new ArgumentDefinition { Name = v.NameIdentifier, Value = null }).ToArray();
			}
		}

		public TransformParameters(Definitions.CodeModel.LibraryElementReference transformation, ArgumentDefinition[] defaultArguments)
		{
			Transformation = transformation;
			// Each passed argument is cloned, so later assignments to the caller's argument
			// objects do not reach this instance.
			DefaultArguments = defaultArguments.Select(p => (ArgumentDefinition) p.Clone()).ToArray();
		}

		public TransformParameters(STLib.LibraryElement transformation)
			: this(CodeModel.LibraryElementReference.Create(transformation)) { }

		public Definitions.CodeModel.LibraryElementReference Transformation { get; private set; }
		public IEnumerable<ArgumentDefinition> DefaultArguments { get; private set; }

		public bool IsIdentity
		{
			get { return Transformation == null; }
		}

		protected override void ReadFrom(IReader reader)
		{
			// Arguments are read before the transformation reference, the same order WriteTo uses.
			DefaultArguments = reader.ReadListOfObjects<ArgumentDefinition>("http://dev.jalmedor.eu/shark-ide-2", "args");
			Transformation = reader.ReadObject<Definitions.CodeModel.LibraryElementReference>("http://dev.jalmedor.eu/shark-ide-2", "t");
		}

		protected override void WriteTo(IWriter writer)
		{
			// An empty argument list is not written at all, while the reference is always written,
			// even when it is null for identity.
			if (DefaultArguments.Count() > 0)
			{
				writer.WriteListOfObjects("http://dev.jalmedor.eu/shark-ide-2", "args", DefaultArguments);
			}
			writer.WriteObject("http://dev.jalmedor.eu/shark-ide-2", "t", Transformation);
		}

		public override object Clone()
		{
			var cloned = (TransformParameters) MemberwiseClone();
			// MemberwiseClone alone would share the argument array, so it is replaced with clones
			// of each argument; the Transformation reference itself stays shared.
			cloned.DefaultArguments = DefaultArguments.Select(p => (ArgumentDefinition) p.Clone()).ToArray();
			return cloned;
		}

		public override string ToString()
		{
			if (Transformation == null)
				return "identity";
			return Transformation.GetFullNamePlain();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TransformParameters);
		}

		public override int GetHashCode()
		{
			if (Transformation != null)
				return Transformation.GetHashCode();
			// Identity hashes to -1, and since all identities are equal to each other they share
			// that hash.
			return -1;
		}

		private static readonly ArgumentDefinition[] m_EmptyArguments = new ArgumentDefinition[0];

		public bool Equals(TransformParameters other)
		{
			// The two-argument Equals here is the static object.Equals. It treats two null
			// references as equal and otherwise calls Transformation.Equals; arguments are
			// ignored.
			return other != null && Equals(other.Transformation, Transformation);
		}
	}
}
