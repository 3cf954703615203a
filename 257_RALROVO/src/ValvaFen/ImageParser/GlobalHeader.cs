/*
 * Parses the image's leading header section. FirstPass reads a dependency-block length at byte 36
 * and walks the zero-terminated identifier strings that start at byte 120. Each identifier is
 * recorded both in order and keyed by its byte offset from 120, and then version words are read at
 * bytes 24, 28 and 0. Every read uses the byte order derived from the magic token. Image resolves
 * names by index through Idents and by offset through Offset2Name, and the second and third passes
 * do nothing here.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ImageParser
{
    public sealed class GlobalHeader : Section
    {
        #region Fields

        /// <summary>
        /// Identifiers in the order they appear in the block, so list index N is the N-th string
        /// read.
        /// </summary>
        private List<string> m_Idents = new List<string>();
        /// <summary>
        /// Keys are offsets relative to byte 120. For example, a first identifier of two characters
        /// is keyed 0 and occupies 2*2+2 = 6 bytes, so the next one is keyed 6.
        /// </summary>
        private Dictionary<UInt32, string> m_Offset2Name = new Dictionary<uint, string>();

        private UInt32 m_ProgramVersion;
        private UInt32 m_LinkerVersion;
        private UInt32 m_FormatVersion;
        private DateTime m_CreateDate;

        #endregion

        #region Properties

        public IList<string> Idents
        {
            get
            {
                return m_Idents.AsReadOnly();
            }
        }

        /// <summary>
        /// Every parse read in this section and in later sections depends on this value, and any
        /// magic token other than the one tested yields Big.
        /// </summary>
        internal override Endianness Endianness
        {
            get
            {
                if (MagicToken == 0x49494949) //IIII
                    return Endianness.Little;
                else
                    return Endianness.Big;
            }
        }

        public UInt32 ProgramVersion
        {
            get
            {
                return m_ProgramVersion;
            }
            private set
            {
                m_ProgramVersion = value;
            }
        }

        public UInt32 LinkerVersion
        {
            get
            {
                return m_LinkerVersion;
            }
            private set
            {
                m_LinkerVersion = value;
            }
        }

        public UInt32 FormatVersion
        {
            get
            {
                return m_FormatVersion;
            }
            private set
            {
                m_FormatVersion = value;
            }
        }

        public DateTime CreateDate
        {
            get
            {
                return m_CreateDate;
            }
            private set
            {
                m_CreateDate = value;
            }
        }
        #endregion

        /// <summary>
        /// An offset that does not start an identifier gives an empty string rather than an
        /// exception.
        /// </summary>
        internal string Offset2Name(UInt32 offset)
        {
            try
            {
                if (m_Offset2Name.ContainsKey(offset))
                    return m_Offset2Name[offset];
                else
                    return "";
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Overrides

        /// <summary>
        /// The reads below go through ImageSection rather than the parameter, so base.FirstPass
        /// runs first.
        /// </summary>
        internal override void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
        {
            base.FirstPass(imageSection, image, context);
            try
            {
                //dependencies
                UInt32 lengthDep = GenericBitConverter.ReadUInt32(Endianness, ImageSection, 36);
                // Stops at the end of the block or when fewer than four bytes of it remain. With
                // lengthDep 10, one three-character identifier moves i from 120 to 128, leaving 2
                // bytes, so the loop ends.
                for (int i = 120; ((UInt32)i < (120 + lengthDep)) && ((120 + lengthDep - i) > 3); )
                {
                    string ident = GenericBitConverter.ReadZeroTerminatedString(Endianness, ImageSection, false, i);
                    m_Idents.Add(ident);
                    // Dictionary.Add throws on a repeated key, but i strictly increases, so each
                    // key is distinct.
                    m_Offset2Name.Add((UInt32)(i - 120), ident);
                    // Advances two bytes per character plus a two-byte terminator.
                    i += ident.Length * 2 + 2;
                }

                // These are read after the identifiers, so if identifier parsing throws, the three
                // versions remain zero.
                ProgramVersion = GenericBitConverter.ReadUInt32(Endianness, ImageSection, 24);
                LinkerVersion = GenericBitConverter.ReadUInt32(Endianness, ImageSection, 28);
                FormatVersion = GenericBitConverter.ReadUInt32(Endianness, ImageSection, 0);
            }
            catch (Exception ex)
            {
                // The failure is only traced, and the header keeps whatever identifiers were
                // collected before it.
                Trace.WriteLine(string.Format("An error occured during parsing, skipping this section. Exception Message:\n{0}\n", ex.Message));
            }
        }

        internal override void SecondPass()
        {
        }

        internal override void ThirdPass()
        {
        }

        /// <summary>
        /// Replaces both collections with new empty ones, so the copy starts with no identifiers
        /// whatever this instance holds.
        /// </summary>
        public override object Clone()
        {
            GlobalHeader s = (GlobalHeader)base.Clone();
            s.m_Idents = new List<string>();
            s.m_Offset2Name = new Dictionary<uint, string>();
            return s;
        }
        #endregion
    }
}
