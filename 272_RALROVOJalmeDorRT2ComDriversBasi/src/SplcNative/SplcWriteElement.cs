/*
 * Describes a writable Splc value by its SplcElementAddr, the same address type that read elements
 * use. That address is persisted as a child object named a.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	[SerializationGuidAttribute("5DDC9DBF-A6BD-458B-A6AB-F661DB0E3A64")]
	public class SplcWriteElement : WriteElement
	{
		#region Private attributes
		private SplcElementAddr m_Addr;
		#endregion

		#region Public properties
		public SplcElementAddr Addr{
			get{return m_Addr;}
			set{m_Addr=value;}
		}
		#endregion

		#region Constructor
		public SplcWriteElement(){}
		#endregion

		#region IRalrovoSerializable Members

		public override void ReadFrom (IReader reader)
		{
			m_Addr = reader.ReadObject<SplcElementAddr>("http://dev.example/rt2com", "a");
		}

		public override void WriteTo (IWriter writer)
		{
            writer.WriteObject("http://dev.example/rt2com", "a", m_Addr);
		}
		#endregion
	}
}
