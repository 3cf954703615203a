/*
 * Describes where one SSCP variable sits in a controller, by CommId, Offset and Length, plus its
 * element type and optional TPG layout, and turns that into parser VariableDefinition keys.
 * SscpReadGroup and SscpReadGroupSegment size their requests with GetLength and GetCount, and key
 * their dictionaries by VarDefinitionForParser. The fields round-trip through ReadFrom and WriteTo
 * as attributes in the shared schema namespace. Equals compares the same fields, including the TPG
 * spec by value.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    [SerializationGuid("4EC9804A-944A-4B31-8E5C-F470A389B532")]
    public struct SscpElementAddr : IRalrovoSerializable
    {
        public uint CommId;
        public uint Offset;
        public uint Length;
        /// <summary>
        /// If set, time is taken from system RTC. If not, time timestamp is taken from controller.
        /// </summary>
        public bool TimeIsSystemRTC;
       
        public ElementType ElementType;

        /// <summary>
        /// Built anew on each read from CommId, Offset and Length only. Two addresses that differ
        /// only in element type, RTC flag or TPG spec give VariableDefinition objects with the same
        /// three values.
        /// </summary>
        public VariableDefinition VarDefinitionForParser
        {
            get
            {
                return new VariableDefinition() { Uid = CommId, Offset = this.Offset, Length = this.Length };                
            }
        }

        /// <summary>
        /// Describes the exception part of a TPG: the same CommId but the offset and length taken
        /// from Tpg. SscpReadGroupSegment registers it as a second request entry.
        /// </summary>
        public VariableDefinition VarDefinitionOfTPGExceptionPartForParser
        {
            get
            {
                return new VariableDefinition() { Uid = CommId, Offset = this.Tpg.ExceptionOffset, Length = this.Tpg.ExceptionLength };
            }
        }

        /// <summary>
        /// Total bytes requested for this address. For a TPG it is the main part plus the exception
        /// part, e.g. Length 48 and ExceptionLength 16 give 64; for other types it is just Length.
        /// </summary>
        public System.UInt32 GetLength()
        {
            if (ElementType == ElementType.TPG)
            {                
                return (System.UInt32)(Length + Tpg.ExceptionLength);
            }
            return Length;
        }

        /// <summary>
        /// Number of request entries the address takes. It is 2 only for a TPG with a non-empty
        /// exception part, matching the second key that SscpReadGroupSegment.AddElement adds;
        /// otherwise it is 1.
        /// </summary>
        public int GetCount()
        {
            if (ElementType == ElementType.TPG)
            {
                if (Tpg.ExceptionLength > 0)
                    return 2;
                else
                    return 1;
            }
            else
            {
                return 1;
            }
        }

        public TpgSpecs Tpg;

        public string DefaultName
        {
            get { return "sscpAddr"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Missing attributes fall back to 0, false and ElementType.BOOL. A tpg object that is not
        /// a TpgSpecs ends up as null through the as cast.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            CommId = reader.ReadValueAsAttribute<uint>("http://schemas.vendor.example/rt2com", "cId", 0);
            Offset = reader.ReadValueAsAttribute<uint>("http://schemas.vendor.example/rt2com", "offs", 0);
            Length = reader.ReadValueAsAttribute<uint>("http://schemas.vendor.example/rt2com", "len", 0);
            TimeIsSystemRTC = reader.ReadValueAsAttribute<bool>("http://schemas.vendor.example/rt2com", "tIsSysRTC", false);
            ElementType = reader.ReadValueAsAttribute<ElementType>("http://schemas.vendor.example/rt2com", "eT", ElementType.BOOL);
            Tpg = reader.ReadAbstractObject("http://schemas.vendor.example/rt2com", "tpg" ) as TpgSpecs;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "cId", CommId);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "offs", Offset);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "len", Length);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "tIsSysRTC", TimeIsSystemRTC, false);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "eT", ElementType);
            writer.WriteAbstractObject("http://schemas.vendor.example/rt2com", "tpg", Tpg);
        }

        public override bool Equals(object obj)
        {
            SscpElementAddr addr;
            if (obj is SscpElementAddr)
            {
                addr = (SscpElementAddr)obj;
            }
            else
            {
                return false;
            }
            // Tpg is compared by value through TpgSpecs.ValueEquals, so two null specs match but
            // null never matches a non-null spec.
            return this.CommId == addr.CommId
                && this.Offset == addr.Offset
                && this.Length == addr.Length
                && this.ElementType == addr.ElementType
                && this.TimeIsSystemRTC == addr.TimeIsSystemRTC
                && TpgSpecs.ValueEquals(this.Tpg, addr.Tpg)
                ;
        }

        public override int GetHashCode()
        {
            // Uses only CommId, Offset and Length, all of which Equals also compares, so equal
            // addresses hash alike. E.g. CommId 1, Offset 4 and Length 2 give 256 + 4 + 2 = 262.
            return unchecked((int)CommId << 8) + (int)Offset + (int)Length;
        }
    }
}
