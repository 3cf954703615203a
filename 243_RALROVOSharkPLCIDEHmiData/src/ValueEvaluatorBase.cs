/*
 * Abstract evaluator that holds a variable reference as a Uri. ReadFrom and WriteTo add a varRef
 * attribute in the shark-hmi namespace to the empty base hooks. Subclasses such as
 * TextValueEvaluator call these methods before handling their own attributes.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ValueEvaluatorBase" />.
	/// </summary>
	public abstract class ValueEvaluatorBase : EvaluatorBase
	{
		public const string XML_ELEMENT_valueEvaluator = "valueEvaluator";
		public const string XML_ATTRIBUTE_variableReference = "varRef";

		public Uri VariableReference { get; set; }

		/// <summary>
		/// TextValueEvaluator overrides this, so concrete evaluators get their own element name.
		/// </summary>
		public override string DefaultName => XML_ELEMENT_valueEvaluator;

		public override void ReadFrom( IReader reader )
		{
			base.ReadFrom( reader );

			VariableReference = reader.ReadValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_variableReference, null );
		}

		public override void WriteTo( IWriter writer )
		{
			base.WriteTo( writer );

			writer.WriteValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_variableReference, VariableReference );
		}
	}
}
