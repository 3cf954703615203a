/*
 * A value evaluator that adds a string format and an optional time zone attribute to the inherited
 * varRef attribute.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("7A0B4390-DB18-4E31-A38B-794476E8540B")]
	public class TextValueEvaluator : ValueEvaluatorBase, ITimeZone
	{
		public const string XML_ELEMENT_textValueEvaluator = "textValueEvaluator";

		public const string XML_ATTRIBUTE_stringFormat = "stringFormat";

		public string StringFormat { get; set; }

		/// <summary>
		/// (357's date-time indicator): the time zone a date-time value is shown in, written as the
		/// "timeZone" attribute only when set.
		/// </summary>
		public string TimeZone { get; set; }

		public override string DefaultName => XML_ELEMENT_textValueEvaluator;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			StringFormat = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_stringFormat);
			// The explicit null fallback, together with the null check on write, keeps a missing
			// timeZone as null in both directions, whereas StringFormat is always written.
			TimeZone = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, "timeZone", null);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_stringFormat, StringFormat);
			if (TimeZone != null)
				writer.WriteValueAsAttribute(NsHmi.NamespaceName, "timeZone", TimeZone);
		}
	}
}
