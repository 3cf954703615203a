/*
 * Value evaluator that adds a format string to its inherited variable reference, saving both as
 * attributes in the shark-hmi namespace.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid( "7A0B4390-DB18-4E31-A38B-794476E8540B" )]
    public class TextValueEvaluator : ValueEvaluatorBase
	{
		public const string XML_ELEMENT_textValueEvaluator = "textValueEvaluator";
		public const string XML_ATTRIBUTE_stringFormat = "stringFormat";

		public string StringFormat { get; set; }

		public override string DefaultName => XML_ELEMENT_textValueEvaluator;

		public override void ReadFrom( IReader reader )
		{
			// The base reads varRef first, then stringFormat falls back to null when it is absent.
			base.ReadFrom( reader );

			StringFormat = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_stringFormat, null );
		}

		public override void WriteTo( IWriter writer )
		{
			base.WriteTo( writer );

			writer.WriteValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_stringFormat, StringFormat );
		}
	}
}
