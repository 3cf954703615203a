/*
 * Serializable alarm point with a name, a numeric uid and an offset, stored as three attributes in
 * the shared HMI namespace.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("146F4216-EE50-4F6F-950E-B1F7A53021D6")]
	public class SscpAlarmPoint : IRalrovoSerializable
    {

		#region Public fields
        public const string XML_ELEMENT_sscpAlarmPoint = "sscpAlarmPoint ";
        #endregion
        
        #region Public properties
		public string Name { get; set; }
		public uint UId { get; set; }
		public int Offset { get; set; }
		#endregion

        #region IRalrovoSerializable implementation

        public string DefaultName => XML_ELEMENT_sscpAlarmPoint;

        /// <summary>
        /// The namespace and attribute names are literals here rather than constants, so renaming
        /// one means editing both ReadFrom and WriteTo.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", "name", string.Empty);
            // Missing attributes fall back to an empty name and to zero for uid and offset; the
            // attribute names match those that Variable uses.
            UId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", "uId", 0u);
            Offset = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", "offset", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", "name", Name);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", "uId", UId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", "offset", Offset);
        }

        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());
    #endregion
    }

}
