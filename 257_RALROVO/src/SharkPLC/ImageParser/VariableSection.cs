/*
 * A variable entry read from an image section, with an optional type reference, flags and initial
 * value. SecondPass resolves the type and flags; ThirdPass needs that type to parse the initial
 * value.
 */
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    [DebuggerDisplay("VAR, name = {Name}, type = {Type}, meta = {Metadata}, flag = {Flag}, init = {Initval}")]
    public class VariableSection : ProgramPartSection
    {
        internal bool IsVariableFlagsPresent => (MagicToken & 32u) != 0;
        internal bool IsInitvalPresent => (MagicToken & 128u) != 0;

        /// <summary>
        /// Each optional 4-byte field follows the previous one only when present; with all present
        /// and no padding, TypeUidOffset, FlagsOffset, InitValLengthOffset and ValueOffset sit 4,
        /// 8, 12 and 16 bytes past MetadataOffset.
        /// </summary>
        internal override int TypeUidOffset => MetadataOffset + (IsMetadataPresent ? 4 : 0);
        internal int FlagsOffset => TypeUidOffset + (IsTypeUidPresent ? 4 : 0);
        internal int InitValLengthOffset => FlagsOffset + (IsVariableFlagsPresent ? 4 : 0);
        internal int ValueOffset => InitValLengthOffset + (IsInitvalPresent ? 4 : 0) + (IsPadded ? 4 : 0);

        public Flags Flags { get; internal set; }
        public DataTypeSection Type { get; internal set; }
        public Value Initval { get; private set; }

        /// <summary>
        /// A missing type UID looks up UID 0, and missing flags parse as 0.
        /// </summary>
        internal override void SecondPass()
        {
            base.SecondPass();
            Type = (DataTypeSection)Image.GetSectionForUID(ReferencedTypeUid.GetValueOrDefault());
            Flags = Section.ParseFlags(GetUint32OrDefault(IsVariableFlagsPresent, FlagsOffset, 0));
        }

        /// <summary>
        /// Parses only when the stored length is positive; otherwise Initval stays null.
        /// </summary>
        internal override void ThirdPass()
        {
            if (GetSint32OrDefault(IsInitvalPresent, InitValLengthOffset, 0) > 0)
            {
                this.Type.ParseData(
                    Endianness,
                    ImageSection,
                    ValueOffset,
                    out var val
                    );

                Initval = val;
            }
        }
    }
}
