/*
 * Keeps a cache of decoded values for the unit at one bus address and moves them between telegrams
 * and the runtime's communication variables. BuildRequestTelegram writes request bytes 0–7 from
 * the cache. Before the first UpdateItems, it first seeds the writable kinds from the variables'
 * written values. ParseResponseTelegram checks a response's address byte and checksum, then
 * decodes its bits into the cache. UpdateItems pushes cached values to readable variables and
 * syncs the writable ones. m_Initialized is set at the end of UpdateItems and separates that first
 * cycle from later ones. Checksums are an 8-bit byte sum XORed with 0x55.
 */
using System;
using System.Linq;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485
{
    //===============================================================
    internal class LG_PI485Device
    {
        //---------------------------------------
        public LG_PI485Device(byte address)
        {
            m_Address = address;
            // One slot per ValueKind (seven), indexed by casting the enum; every slot starts at 0.
            m_CurrentValues = new int[Enum.GetValues(typeof(ValueKind)).Length];
            m_Initialized = false;
        }

        //---------------------------------------
        public void UpdateItems(UpdaterItemsList registeredItems, bool writeOnChangeEnabled)
        {
            for (int i = 0; i < registeredItems.Count; i++)
            {
                // The list holds items for every address, so only those whose address matches this
                // device are handled below.
                LG_PI485Address addrParams = registeredItems[i].CommVariable.CommunicationParameters as LG_PI485Address;
                if (addrParams.Address == m_Address)
                {
                    // Readable variables always get the cached value; write-only ones get it too
                    // when write-on-change is off, so they mirror the device.
                    if (addrParams.AccessType == AccessType.ReadOnly ||
                        (!writeOnChangeEnabled && addrParams.AccessType == AccessType.WriteOnly))
                    {
                        int val = m_CurrentValues[(int)addrParams.ValueKind];
                        // Only room temperature goes through the lookup table; every other kind is
                        // passed on as its raw decoded number.
                        if (addrParams.ValueKind == ValueKind.RoomTemperature)
                        {
                            TransformRoomTemperature(ref val);
                        }
                        registeredItems[i].CommVariable.SetInt64Value(ValueSelection.Current, (long)val, RuntimeValueAttributes.NowAndGood, ValueTransformation.RawToEngineering);
                    }
                    if (writeOnChangeEnabled && addrParams.AccessType == AccessType.WriteOnly)
                    {
                        // First pass: the variable takes whatever the cache holds at this point,
                        // which may be values seeded by BuildRequestTelegram or decoded from a
                        // response.
                        if (!m_Initialized)
                        {
                            //Update from Slot (after Init):
                            registeredItems[i].CommVariable.SetInt64Value(ValueSelection.Current, (long)m_CurrentValues[(int)addrParams.ValueKind], RuntimeValueAttributes.NowAndGood, ValueTransformation.RawToEngineering);
                        }
                        else
                        {
                            RuntimeValueAttributes attrs;
                            // Later passes read the variable's own current value untransformed and
                            // set it back with NowAndGood, so the value itself stays as the
                            // variable holds it.
                            object val = registeredItems[i].CommVariable.GetValue(ValueSelection.Current, out attrs, ValueTransformation.None);
                            //Update to Slot:
                            registeredItems[i].CommVariable.SetValue(ValueSelection.Current, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                        }
                    }
                }
            }
            // Set after the loop even when no item matched, so the seeding in BuildRequestTelegram
            // and the first-pass branch above run only once.
            m_Initialized = true;
        }

        //---------------------------------------
        void TransformRoomTemperature(ref int value)
        {
            // Raw bytes below 0x4c clamp to 40 and at or above 0xa2 clamp to 10, matching the table's
            // ends. Example: raw 0x4c gives 40, raw 0x4e gives 39, raw 0x58 gives 35.
            if (value < 0x4c)
                value = 40;
            else if (value >= 0xa2)
                value = 10;
            else
                value = RoomTempTransformationTable[value - 0x4c];
        }

        //---------------------------------------
        static int[] RoomTempTransformationTable = {
            40, 40, 39, 39, 38, 38, 37, 37, 36, 36,
            35, 35, 35, 34, 34, 34, 33, 33, 32, 32,
            32, 31, 31, 30, 30, 30, 29, 29, 29, 28,
            28, 28, 27, 27, 27, 26, 26, 25, 25, 25,
            24, 24, 24, 23, 23, 23, 22, 22, 22, 21,
            21, 21, 20, 20, 20, 19, 19, 19, 18, 18,
            18, 17, 17, 17, 17, 16, 16, 16, 15, 15,
            15, 14, 14, 14, 13, 13, 13, 12, 12, 12,
            11, 11, 11, 10, 10, 10
        };

        //---------------------------------------
        private int[] m_CurrentValues;
        private byte m_Address;
        private bool m_Initialized;

        //---------------------------------------
        public int GetCurrentValue(ValueKind valueKind)
        {
            // No range check; valueKind must be one of the defined members 0–6.
            return m_CurrentValues[(int)valueKind];
        }

        //---------------------------------------
        public void SetCurrentValue(ValueKind valueKind, int value)
        {
            m_CurrentValues[(int)valueKind] = value;
        }

        //---------------------------------------
        public bool ParseResponseTelegram(byte[] buffer)
        {
            // The address is checked at byte 4, and the checksum at byte 15 covers bytes 0–14. A
            // buffer of 15 bytes or fewer fails CheckCrc. On any failure, the cache is left
            // unchanged.
            if (buffer[4] != m_Address || !CheckCrc(buffer, 15))
            {
                return false;
            }
            m_CurrentValues[(int)ValueKind.UnitRun] = (buffer[1] & 0x01);                                                                          //Bit0
            m_CurrentValues[(int)ValueKind.ErrorCode] = (buffer[5] & 0x01);                                                                        //Bit0
            // Bits 6, 5 and 4 of byte 6 (UnitRun is 0) are masked, summed and shifted down, giving
            // 0–7. For example, byte 0x5B gives fan speed 5, AutoSwing 1 (bit 3) and Mode 3 (0x5B
            // & 7).
            m_CurrentValues[(int)ValueKind.FanSpeed] = ((buffer[(int)ValueKind.UnitRun + 6] & (1 << 6)) + (buffer[(int)ValueKind.UnitRun + 6] & (1 << 5)) + (buffer[(int)ValueKind.UnitRun + 6] & (1 << 4))) >> 4;   //Bits4-6
            m_CurrentValues[(int)ValueKind.AutoSwing] = (buffer[(int)ValueKind.UnitRun + 6] & (1 << 3)) >> 3;                                      //Bit 3
            m_CurrentValues[(int)ValueKind.Mode] = (buffer[6] & 0x07);                                                                             //Bits 0-2
            // Low four bits of byte 7, so 0–15.
            m_CurrentValues[(int)ValueKind.SetTemperature] = (buffer[(int)ValueKind.UnitRun + 7] & 0xF);                                           //Bits 0-3
            // Stored raw; it is turned into a temperature only when UpdateItems hands it to a
            // variable.
            m_CurrentValues[(int)ValueKind.RoomTemperature] = buffer[8];                                                                           //Byte 8
            return true;
        }

        //---------------------------------------
        public void BuildRequestTelegram(bool exeFlag, byte[] buffer, UpdaterItemsList registeredItems)
        {
            buffer[0] = 0x80;
            buffer[1] = 0x00;
            buffer[2] = 0xA0;

            //If wasn't initiated yet, read the values from the slots, if they have any write access, to prevent rewriting of data:
            if (!m_Initialized)
            {
                // Only write-only variables of this address seed the cache. RoomTemperature and
                // ErrorCode have no case, so they are never seeded.
                for (int i = 0; i < registeredItems.Count; i++)
                {
                    LG_PI485Address addrParams = registeredItems[i].CommVariable.CommunicationParameters as LG_PI485Address;
                    RuntimeValueAttributes attrs;
                    CommunicationVariable commVar = registeredItems[i].CommVariable;
                    if (addrParams.Address == m_Address && addrParams.AccessType == AccessType.WriteOnly)
                    {
                        switch (addrParams.ValueKind)
                        {
                            case ValueKind.AutoSwing:
                                // Reads the written value scaled back to raw form and truncates it
                                // to int.
                                m_CurrentValues[(int)ValueKind.AutoSwing] = (int)commVar.GetInt64(ValueSelection.Written, out attrs, ValueTransformation.EngineeringToRaw);
                                break;
                            case ValueKind.FanSpeed:
                                m_CurrentValues[(int)ValueKind.FanSpeed] = (int)commVar.GetInt64(ValueSelection.Written, out attrs, ValueTransformation.EngineeringToRaw);
                                break;
                            case ValueKind.Mode:
                                m_CurrentValues[(int)ValueKind.Mode] = (int)commVar.GetInt64(ValueSelection.Written, out attrs, ValueTransformation.EngineeringToRaw);
                                break;
                            case ValueKind.SetTemperature:
                                m_CurrentValues[(int)ValueKind.SetTemperature] = (int)commVar.GetInt64(ValueSelection.Written, out attrs, ValueTransformation.EngineeringToRaw);
                                break;
                            case ValueKind.UnitRun:
                                m_CurrentValues[(int)ValueKind.UnitRun] = (int)commVar.GetInt64(ValueSelection.Written, out attrs, ValueTransformation.EngineeringToRaw);
                                break;
                        }
                    }
                }
            }

            buffer[3] = m_Address; //Address
            // Bit 1 carries exeFlag and bit 0 carries UnitRun; exeFlag true with UnitRun 1 gives
            // 0x03.
            buffer[4] = (byte)(((exeFlag ? 1 : 0) << 1) | (m_CurrentValues[(int)ValueKind.UnitRun] & 1));
            // Packs fan speed into bits 4–6, swing into bit 3 and mode into bits 0–2. For example,
            // fan 5, swing 1 and mode 3 give 0x5B, the same layout ParseResponseTelegram reads
            // from byte 6.
            buffer[5] = (byte)(((m_CurrentValues[(int)ValueKind.FanSpeed] & 7) << 4) | ((m_CurrentValues[(int)ValueKind.AutoSwing] & 1) << 3) | (m_CurrentValues[(int)ValueKind.Mode] & 7));
            // Keeps the low five bits of the set temperature.
            buffer[6] = (byte)(m_CurrentValues[(int)ValueKind.SetTemperature] & 0x1F);
            // Checksum over bytes 0–6, stored right after them.
            buffer[7] = CalculateCrc(buffer, 7); //CRC
        }

        //---------------------------------------
        public static byte CalculateCrc(byte[] buffer, int crcOffset)
        {
            byte crc = 0x00;
            // Math.Min stops at the buffer's end when crcOffset is larger; byte addition wraps
            // modulo 256 in the default unchecked context.
            for (int i = 0; i < Math.Min(buffer.Length, crcOffset); i++)
                crc += buffer[i];
            // Example: bytes summing to 0x1A0 leave crc 0xA0, and 0xA0 ^ 0x55 gives 0xF5.
            return (byte)(crc ^ 0x55);
        }

        //---------------------------------------
        public static bool CheckCrc(byte[] buffer, int crcOffset)
        {
            // The checksum byte itself must exist at crcOffset; a shorter buffer is rejected
            // instead of throwing.
            if (buffer.Length <= crcOffset)
            {
                return false;
            }
            // Recomputes the checksum over bytes 0 to crcOffset-1 and compares it with the stored
            // byte.
            return buffer[crcOffset] == CalculateCrc(buffer, crcOffset);
        }
    }
}
