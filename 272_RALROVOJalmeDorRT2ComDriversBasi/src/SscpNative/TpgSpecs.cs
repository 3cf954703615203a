/*
 * Abstract description of a TPG value's layout: the element type of its items, whether an
 * exception part exists, and where that part sits. Subclasses supply ParseTpg, ParseExceptions and
 * GetRawData, and SscpReadGroupSegment calls ParseTpg on the main data and ParseExceptions on the
 * exception part. The protected helpers align an offset to the item size and read or write one
 * item according to ItemType. ReadFrom and WriteTo persist the base fields, and ValueEquals
 * compares them so SscpElementAddr.Equals can compare specs by value.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    public abstract class TpgSpecs : IRalrovoSerializable
    {




        #region // Auxiliary constants

        // Constants [Days, Hours, Minutes]
        public const int DAYS_IN_WEEK = 7;
        public const int HOURS_IN_DAY = 24;
        public const int MINUTES_IN_HOUR = 60;
        /// <summary>
        /// 60 * 24 = 1440 minutes per day, and MINUTES_IN_WEEK works out to 10080.
        /// </summary>
        public const int MINUTES_IN_DAY = MINUTES_IN_HOUR * HOURS_IN_DAY;
        public const int MINUTES_IN_WEEK = MINUTES_IN_HOUR * HOURS_IN_DAY * DAYS_IN_WEEK;

        #endregion


        public ElementType ItemType;
        /// <summary>
        /// Zero when HasExceptions is false, in which case SscpElementAddr counts no exception
        /// part.
        /// </summary>
        public uint ExceptionLength;
        public uint ExceptionOffset;
        public bool HasExceptions;
        /// <summary>
        /// Data of driver are being set to task from process, so serialization is not possible. Use as a temporary storage between save and load.
        /// </summary>
        public object TemporaryUserData_DoNoUseInSCADARuntime = null;



        
        
        




        public abstract void GetRawData(BasicTpgValue tpgValue, uint tpgLength, out byte[] tpgBuffer, out byte[] exceptionsBuffer);


        public abstract BasicTpgValue ParseExceptions(BasicTpgValue tpgValue, byte[] buffer);

        public abstract BasicTpgValue ParseTpg(byte[] buffer);

        /// <summary>
        /// Rounds the offset up to the next multiple of the item size in bytes, counting a size
        /// below one byte as 1. With a 2-byte item, offset 5 becomes 6; with a 4-byte item, 5
        /// becomes 8.
        /// </summary>
        protected int GetItemOffset(int startOffset)
        {
            int offset = startOffset;
            int itemSize = (SscpHelpers.GetTypeSizeInBits(ItemType) / 8);
            if(itemSize == 0)
            {
                itemSize = 1;
            }
            while (offset % itemSize != 0)
            {
                offset++;
            }
            return offset;
        }

        /// <summary>
        /// Only the argument matching ItemType is written, at the aligned offset, and the others
        /// are ignored. Types other than UINT, REAL and BOOL throw NotImplementedException.
        /// </summary>
        protected void SetItemState(byte[] buffer, int offset, bool boolValue, ushort intValue, float realValue)
        {
            int _offset = GetItemOffset(offset);
            switch (ItemType)
            {
                case ElementType.UINT:
                    unchecked
                    {
                        ParsingHelpers.PlaceUInt16ToBuffer(buffer, _offset, true, (ushort)intValue);
                    }
                    break;
                case ElementType.REAL:
                    BEConverter.SetFloat32ToBuffer(buffer, _offset, realValue);
                    break;
                case ElementType.BOOL:
                    buffer[_offset] = (byte)(boolValue ? 1 : 0);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Reads one item at the aligned offset and fills all three out views from it. A UINT is
        /// narrowed to short unchecked, so 65535 reads as -1.
        /// </summary>
        protected BasicTpgSpecialEventItem GetItemState(byte[] buffer, int offset, out bool boolValue, out short intValue, out float realValue)
        {
            int _offset = GetItemOffset(offset);
            BasicTpgSpecialEventItem result = new BasicTpgSpecialEventItem();
            switch (ItemType)
            {
                case ElementType.UINT:
                    unchecked
                    {
                        intValue = (short)((long)SscpHelpers.ParseValue(buffer, ItemType, _offset));
                        boolValue = Convert.ToBoolean(intValue);
                        realValue = Convert.ToSingle(intValue);
                    }
                    break;
                case ElementType.REAL:
                    unchecked
                    {
                        realValue = (float)((double)SscpHelpers.ParseValue(buffer, ItemType, _offset));
                        boolValue = Convert.ToBoolean(realValue);
                        // NaN and infinity have no Int16 value, so they map to 0x7fff. Other reals
                        // are rounded by Convert.ToInt16, which throws OverflowException outside
                        // the Int16 range.
                        if (float.IsNaN(realValue) || float.IsInfinity(realValue))
                            intValue = 0x7fff;
                        else
                            intValue = Convert.ToInt16(realValue);
                    }
                    break;
                case ElementType.BOOL:
                    boolValue = (bool)SscpHelpers.ParseValue(buffer, ItemType, _offset);
                    intValue = Convert.ToInt16(boolValue);
                    realValue = Convert.ToSingle(boolValue);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
            return result;
        }

        public string DefaultName
        {
            get { return "tpgSpecs"; }
        }

        /// <summary>
        /// Exception length and offset are read only when hasExc is set and are otherwise forced to
        /// 0. ItemType defaults to UINT.
        /// </summary>
        public void ReadFrom(IReader reader)
        {

            HasExceptions = reader.ReadValueAsAttribute<bool>("http://schemas.vendor.example/rt2com", "hasExc", false);
            if(HasExceptions)
            {
                ExceptionLength = reader.ReadValueAsAttribute<uint>("http://schemas.vendor.example/rt2com", "excL", 0);
                ExceptionOffset = reader.ReadValueAsAttribute<uint>("http://schemas.vendor.example/rt2com", "excO", 0);
            }
            else
            {
                ExceptionLength = 0;
                ExceptionOffset = 0;
            }

            ItemType = reader.ReadValueAsAttribute<ElementType>("http://schemas.vendor.example/rt2com", "iT", ElementType.UINT);
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Mirrors ReadFrom: the exception attributes are written only when HasExceptions is set.
        /// </summary>
        public void WriteTo(IWriter writer)
        {          
            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "hasExc", HasExceptions);
            if (HasExceptions)
            {
                writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "excL", ExceptionLength, 0u);
                writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "excO", ExceptionOffset, 0u);
            }

            writer.WriteValueAsAttribute("http://schemas.vendor.example/rt2com", "iT", ItemType, ElementType.UINT);
        }

        /// <summary>
        /// Null-safe entry point: two nulls are equal, while null and non-null are not.
        /// </summary>
        internal static bool ValueEquals(TpgSpecs x, TpgSpecs y)
        {
            if (x == null)
                return y == null;
            return x.ValueEquals(y);
        }

        /// <summary>
        /// Compares the base fields only; TemporaryUserData_DoNoUseInSCADARuntime takes no part.
        /// </summary>
        public virtual bool ValueEquals(TpgSpecs y)
        {
            if (y == null)
                return false;
            return ExceptionOffset == y.ExceptionOffset
                && ExceptionLength == y.ExceptionLength
                && HasExceptions == y.HasExceptions
                && ItemType == y.ItemType
                ;
        }
    }
}
