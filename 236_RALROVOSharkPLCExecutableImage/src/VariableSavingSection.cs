/*
 * Holds the settings for variable saving, periodic saving and retain, and serializes them as an
 * image section in the image's endianness. The properties only store values. WriteContent and
 * ReadContent turn them into a fixed field order and pick one of two layouts by the section's
 * custom-data version. From version 2 on, the retain setting becomes a flags byte followed by the
 * retain minimum period and the cycle counter; below 2 it is a single bool. ReadContent must read
 * the fields in exactly the order WriteContent writes them.
 */
using RALROVO.Core.Platforms;
using System;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class VariableSavingSection : ImageSection
    {
        bool m_Enable;
        bool m_PeriodicSaveEnable;
        TimeSpan m_Period;
        FqNameAndOffset m_TriggerVariable;
        FqNameAndOffset m_LastSaveTimeVariable;
        /// <summary>
        /// Enables variable retaining.
        /// Should be true by default to ensure compatibility with old clients, which are not aware of this feature and will never set this field to false.
        /// </summary>
        bool m_RetainEnable;
        /// <summary>
        /// Minimum time that should be waited when toggling false ==> true on TriggerVariable to actually perform that operation.
        /// </summary>
        TimeSpan m_RetainMinPeriod;
        /// <summary>
        /// The last value of the cycle counter when performing the save. This is in essence a controlled heat-beat.
        /// </summary>
        uint m_RetainCycleCounter;

        /// <summary>
        /// Defaults leave saving off, set a one-hour period, use empty trigger and last-save
        /// variables and keep retain enabled.
        /// </summary>
        public VariableSavingSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : base(image, sectionCustomDataLikeVersion, 0x56415356)
        {
            m_Enable = false;
            m_PeriodicSaveEnable = false;
            m_Period = TimeSpan.FromHours(1);
            m_TriggerVariable = new FqNameAndOffset("", 0);
            m_LastSaveTimeVariable = new FqNameAndOffset("", 0);
            m_RetainEnable = true;
            m_RetainMinPeriod = TimeSpan.Zero;
            m_RetainCycleCounter = 0;
        }

        public bool Enable
        {
            get { return m_Enable; }
            set { m_Enable = value; }
        }

        public bool PeriodicSaveEnable
        {
            get { return m_PeriodicSaveEnable; }
            set { m_PeriodicSaveEnable = value; }
        }

        public TimeSpan Period
        {
            get { return m_Period; }
            set { m_Period = value; }
        }

        public FqNameAndOffset TriggerVariable
        {
            get { return m_TriggerVariable; }
            set { m_TriggerVariable = value; }
        }

        public FqNameAndOffset LastSaveTimeVariable
        {
            get { return m_LastSaveTimeVariable; }
            set { m_LastSaveTimeVariable = value; }
        }

        public bool RetainEnable
        {
            get { return m_RetainEnable; }
            set { m_RetainEnable = value; }
        }

        public TimeSpan RetainMinPeriod
        {
            get { return m_RetainMinPeriod; }
            set { m_RetainMinPeriod = value; }
        }

        public uint RetainCycleCounter
        {
            get { return m_RetainCycleCounter; }
                set { m_RetainCycleCounter = value; }
        }

        protected override void WriteContent(System.IO.BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteBool(Image.Endianness, m_Enable, bw);
            GenericBitConverter.WriteBool(Image.Endianness, m_PeriodicSaveEnable, bw);
            // Stored as whole minutes, truncated, with a floor of 1: 30 seconds gives 0.5 minutes
            // and is written as 1, and 90.5 minutes is written as 90.
            UInt32 PeriodInMinutes = (UInt32)m_Period.TotalMinutes;
            if (PeriodInMinutes < 1)
            {
                PeriodInMinutes = 1;
            }
            GenericBitConverter.WriteUInt32(Image.Endianness, PeriodInMinutes, bw);
            // Variable references are written with the UID mapper but read back without it.
            m_TriggerVariable.Write(Image.Endianness, bw, uidMapper);
            m_LastSaveTimeVariable.Write(Image.Endianness, bw, uidMapper);
            if (m_SectionCustomDataLikeVersion >= 2)
            {
                // Bit 0 records retain disabled rather than enabled, so a zero flags byte means
                // retain on, which matches the default.
                Byte Flags = 0;
                if (!m_RetainEnable)
                {
                    Flags = unchecked((Byte)(Flags | 1));
                }
                GenericBitConverter.WriteUInt8(Image.Endianness, Flags, bw);
                // Truncated to whole milliseconds and written as 32 bits.
                UInt32 RetainMinPeriodInMs = (UInt32)m_RetainMinPeriod.TotalMilliseconds;
                GenericBitConverter.WriteUInt32(Image.Endianness, RetainMinPeriodInMs, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, m_RetainCycleCounter, bw);
            }
            else
            {
                // Older layout: one bool that is true when retain is disabled.
                GenericBitConverter.WriteBool(Image.Endianness, (!m_RetainEnable), bw);
            }
        }

        public override void ReadContent(System.IO.BinaryReader br, uint sectionLength, bool strippedImage = false)
        {
            m_Enable = GenericBitConverter.ReadBool(Image.Endianness, br);
            m_PeriodicSaveEnable = GenericBitConverter.ReadBool(Image.Endianness, br);
            // Reading back restores only whole minutes, so a period written from 90.5 minutes
            // reads as 90.
            m_Period = TimeSpan.FromMinutes(GenericBitConverter.ReadUInt32(Image.Endianness, br));
            m_TriggerVariable.Read(Image.Endianness, br);
            m_LastSaveTimeVariable.Read(Image.Endianness, br);
            // Must use the same version test as WriteContent, or the remaining bytes are misread.
            if (m_SectionCustomDataLikeVersion >= 2)
            {
                Byte Flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                m_RetainEnable = ((Flags & 0x01) == 0);
                m_RetainMinPeriod = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                m_RetainCycleCounter = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            }
            else
            {
                // In this layout RetainMinPeriod and RetainCycleCounter keep whatever values the
                // object already had.
                m_RetainEnable = (!GenericBitConverter.ReadBool(Image.Endianness, br));
            }
        }
    }
}
