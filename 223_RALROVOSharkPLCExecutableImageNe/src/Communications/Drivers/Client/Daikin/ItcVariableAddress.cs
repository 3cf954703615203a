/*
 * Adds a one-byte ITC bus address and a one-byte variable kind to the network variable address,
 * and serializes them after the base data in that order. The static helpers convert the byte
 * address to and from its text form "layer:group-NN", and every address from 0 to 0x7F converts to
 * text and back unchanged.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin
  {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;

  public class ItcVariableAddress : IntegrationNetVariableAddress
    {
    public byte Address { get; set; }

    public byte VariableKind { get; set; }

    public ItcVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, byte address,
                              byte variableKind, StTargetType targetType) :
      base(group, variableAndOffset, userMappedVariables, targetType, 0, 0)
      {
      VariableKind = variableKind;
      Address = address;
      }

    public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
      {
      base.Write(bw, uidMapper, partInfo);
      bw.Write(Address);
      bw.Write(VariableKind);
      }

    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
      {
      base.Read(br, partInfo);
      Address = br.ReadByte();
      VariableKind = br.ReadByte();
      }

    public static string StringFromAddress(byte address)
      {
      if(address > 0x7f)
        {
        throw new ArgumentException($"Address must be between {0} and {0x7f}", nameof(address));
        }

      // Bit 6 selects layer 2 over layer 1, bits 4 and 5 give group 1 to 4, and the low four bits
      // give the two-digit number. For example, 0x5A gives layer 2, group 2 and number 10, which
      // is "2:2-10".
      int layer = (address & 0b0100_0000) == 0b0100_0000 ? 2 : 1;
      int group = (address >> 4 & 0b011) + 1;
      int groupAddress = address & 0b0000_1111;
      return $"{layer}:{group}-{groupAddress,2:00}";
      }

    public static bool TryGetAddress(string addressString, out byte address)
      {
      // Only the exact six-character form is accepted, with a one-digit layer from 1 to 2, a group
      // from 1 to 4 and a number from 00 to 15. When false is returned, address may hold a partial
      // sum.
      address = 0;
      if(addressString == null ||
         addressString.Length != 6)
        {
        return false;
        }

      // layer
      if(addressString[0] >= '1' &&
         addressString[0] <= '2')
        {
        address += (byte) ((addressString[0]       - '1') * 0b01_00_0000);
        }
      else
        {
        return false;
        }

      if(addressString[1] != ':')
        {
        return false;
        }

      // group
      if(addressString[2] >= '1' &&
         addressString[2] <= '4')
        {
        address += (byte) ((addressString[2] - '1') * 0b00_01_0000);
        }
      else
        {
        return false;
        }

      if(addressString[3] != '-' ||
         addressString[4] < '0' ||
         addressString[4] > '9' ||
         addressString[5] < '0' ||
         addressString[5] > '9')
        {
        return false;
        }

      // groupAddress
      int groupAddress = (addressString[4] - '0') * 10 + addressString[5] - '0';
      if(groupAddress > 0b0000_1111)
        {
        return false;
        }

      address += (byte) groupAddress;
      return true;
      }

    public static byte GetAddress(string addressString)
      {
      if(TryGetAddress(addressString, out var address))
        {
        return address;
        }
      throw new ArgumentException("Invalid addressString: '" + addressString + "'");
      }
    }
  }
