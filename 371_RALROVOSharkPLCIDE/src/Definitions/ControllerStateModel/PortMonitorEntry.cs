/*
 * A single port monitor record made of a tag, a time and a parsed value, together with static
 * helpers for decoding tagged binary data. ProcessTag reads a tag header at an offset and reports
 * the header length, tag number, content length and tag type. ReadNumericValue then reads the
 * content bytes and advances the caller's offset.
 */
using System;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class PortMonitorEntry : PropertyChangedNotifierBase, IUpdatable<PortMonitorEntry>
   {
      int m_Tag = 0;
      PMValueBase m_ValueBase = null;
      DateTime m_Time = DateTime.MinValue;

      public int Tag
      {
         get { return m_Tag; }
         set { DoPropertyChange(ref m_Tag, value); }
      }

      public DateTime Time
      {
         get { return m_Time; }
         set { DoPropertyChange(ref m_Time, value); }
      }

      public PMValueBase ValueBase
      {
         get { return m_ValueBase; }
         set { DoPropertyChange(ref m_ValueBase, value); }
      }

      public PortMonitorEntry()
      {
         Tag = 0;
      }

      public PortMonitorEntry(int tag)
      {
         Tag = tag;
      }

      /// <summary>
      /// Builds the value little-endian from up to contentLength bytes starting at offset, and
      /// advances offset past each byte it reads. For example, 0x34 then 0x12 gives 0x1234. Reading
      /// stops at the end of the array, so short data gives a partial value, and a set top bit
      /// makes the long negative.
      /// </summary>
      public static long ReadNumericValue(int tagNumber, int contentLength, byte[] data, ref int offset)
      {
         ulong ret = 0;
         for (int i = 0; i < contentLength && offset < data.Length; i++)
         {
            ret |= (ulong)((ulong)data[offset++] << (i * 8));
         }

         return (long)ret;
      }

      /// <summary>
      /// The return value is the header length in bytes. A high nibble of 0xF means the next byte
      /// holds the tag number; otherwise the high nibble is the tag number. Example: 0x23 gives tag
      /// 2, length 3, return 1. Example: 0xF5 0x40 0xFE 0x01 0x00 gives tag 0x40, length 256,
      /// return 5.
      /// </summary>
      public static int ProcessTag(byte[] data, int offset, out int tagNumber, out int contentLength, out TagType tagType)
      {
         int ret = 1; //minimal tag length
         int tagTypeLength = 1;

         tagType = TagType.IntegralNumeric;

         if ((data[offset] & 0xF0) == 0xF0)
         {
            //extended format
            tagNumber = data[offset + 1];
            tagTypeLength++;
            ret++;
         }
         else
         {
            tagNumber = (data[offset] >> 4);
         }

         // A low nibble of 0xE marks a read request and 0xF a write request; neither has content.
         // This test comes first because both values also have bit 3 set.
         if ((data[offset] & 0xF) == (int)0xE || (data[offset] & 0xF) == (int)0xF)
         {
            tagType = ((data[offset] & 0xF) == 0xE ? TagType.ReadRequest : TagType.WriteRequest);
            contentLength = 0;
         }
         else
         {
            if ((data[offset] & 0x8) != 0)
            {
               //variable content length
               tagNumber |= 0x8000;
            }

            // Low three bits of 0 to 4 are the content length itself. Values of 5 to 7 mean the
            // length follows the tag bytes: after 0xFE as 2 big-endian bytes, after 0xFF as 4
            // big-endian bytes, otherwise that single byte is the length.
            if ((data[offset] & 0x7) > 0x4)
            {
               if (data[offset + tagTypeLength] == 0xFE)
               {
                  contentLength = ((data[offset + tagTypeLength + 1] << 8) | (data[offset + tagTypeLength + 2]));
                  ret += 3;
               }
               else if (data[offset + tagTypeLength] == 0xFF)
               {
                  contentLength = ((data[offset + tagTypeLength + 1] << 24) | (data[offset + tagTypeLength + 2] << 16) | (data[offset + tagTypeLength + 3] << 8) | (data[offset + tagTypeLength + 4]));
                  ret += 5;
               }
               else
               {
                  contentLength = (data[offset + tagTypeLength]);
                  ret++;
               }
            }
            else
            {
               contentLength = (data[offset] & 0x7);
            }
         }

         return ret;
      }

      public override string ToString()
      {
         if (m_ValueBase != null)
         {
            // The tag is shown in hexadecimal, followed by the short time and then the value when
            // one is set.
            return m_Tag.ToString("X") + " - " + m_Time.ToShortTimeString() + " -> " + m_ValueBase.ToString();
         }
         else
         {
            return m_Tag.ToString("X") + " - " + m_Time.ToShortTimeString();
         }
      }

      /// <summary>
      /// Copies Tag and ValueBase but not Time, and always returns true.
      /// </summary>
      public bool Update(PortMonitorEntry source)
      {
         this.Tag = source.Tag;
         this.ValueBase = source.ValueBase;

         return true;
      }
   }
}
