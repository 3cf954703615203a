/*
 * Wraps one alarm text in a serializable struct whose equality, hashing and text output all depend
 * on Text alone.
 */
using System;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Keeps an alarm string in a data point
	/// </summary>
	[SerializationGuid("C4EEA269-2525-45BF-83BC-6666A0AB82E0")]
	public struct AlarmStringRecord : IRalrovoSerializable
	{
		/// <summary>
		/// Default instance whose Text is null; it equals any record whose Text is null.
		/// </summary>
		public static readonly AlarmStringRecord Empty=new AlarmStringRecord();

		public string Text;

		public AlarmStringRecord(string text)
		{
			Text=text;
		}

		/// <summary>
		/// a == b comparison.
		/// </summary>
		public static bool operator==(AlarmStringRecord x,AlarmStringRecord y)
		{
			// String == compares content ordinally, so "Alarm" and "alarm" are different records,
			// while two null Texts are equal.
			return (x.Text==y.Text);
		}

		public static bool operator!=(AlarmStringRecord x,AlarmStringRecord y)
		{
			return !(x==y);
		}

		public override bool Equals(object obj)
		{
			// Only a boxed AlarmStringRecord can be equal. Null, or any other type, gives false,
			// even a plain string with the same text.
			if ((obj==null)||(obj.GetType()!=typeof(AlarmStringRecord))) return false;
			return this==((AlarmStringRecord)obj);
		}

		public override int GetHashCode()
		{
			// Null Text hashes to 0, which keeps hashing consistent with ==, under which two null
			// Texts are equal.
			if (Text==null) return 0;
			return Text.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("{0}",Text);
		}

		#region IRalrovoSerializable Members

		public Guid TypeId
		{
			get {return SerializationGuidAttribute.GetTypeGuid(this.GetType());}
		}

		public string DefaultName
		{
			get {return "alrStrRec";}
		}

		public void ReadFrom(IReader reader)
		{
			this.Text=reader.ReadValueAsElement<string>(BasicDPPropertiesPlugin.Namespaces.Props,"text","???");
		}

		public void WriteTo(IWriter writer)
		{
			// Writes Text as element "text" in the plugin's Props namespace, the same name
			// ReadFrom reads.
			writer.WriteValueAsElement(BasicDPPropertiesPlugin.Namespaces.Props,"text",this.Text);
		}

		#endregion
	}
}
