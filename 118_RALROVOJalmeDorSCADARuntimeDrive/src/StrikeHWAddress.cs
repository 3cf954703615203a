/*
 * Holds one variable's device addressing (device kind, byte offset, length, scale factor K and a
 * variable-type string) and stores it as XML child elements. On load, it resets every field to a
 * default and then overwrites the fields whose elements can be parsed. The values in Offset and
 * Length also produce the read address text, and the write address is fixed as read-only.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using System.Xml;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Strike
{
   /// <summary>
   /// Members are saved by name through ToString and read back with Enum.Parse, so renaming a
   /// member makes stored values fall back to Strike, which is 0 and the load default.
   /// </summary>
   public enum DeviceType
   {
      Strike=0,

      ClimaCell,

      Kuhner

   }

   public class StrikeHWAddress : ICommunicationParameters
   {
       public string DefaultName => "strikeHWAddress";
       /// <summary>
       /// Both persistence hooks route through LegacyXmlSerialization, passing the XML load and
       /// save methods below as callbacks.
       /// </summary>
       public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
       public System.Guid TypeId => GetType().GUID;
       public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
      DeviceType  m_DeviceType;

      public DeviceType DeviceType
      {
         get { return m_DeviceType; }
         set { m_DeviceType = value; }
      }


      int m_Offset;

     
      public int Offset
      {
         get { return m_Offset; }
         set { m_Offset = value; }
      }


    
      int m_Length;
  
      public int Length
      {
         get { return m_Length; }
         set { m_Length = value; }
      }

      /// <summary>
      /// Scale factor; the XML form uses XmlConvert, so the decimal separator does not depend on
      /// the current culture.
      /// </summary>
      double m_K;

      public double K
      {
         get { return m_K; }
         set { m_K = value; }
      }

      string m_KuhnerVarType;

      public string KuhnerVarType
      {
         get { return m_KuhnerVarType; }
         set { m_KuhnerVarType = value; }
      }

      #region ICommunicationParameters Members
      /// <summary>
      /// Element names written here must match the case labels in
      /// LoadCommunicationParametersFromXML, or the values are dropped on reload.
      /// </summary>
      public void SaveCommunicationParametersToXML(XmlWriter text_writer)
      {
         text_writer.WriteElementString("DeviceType", m_DeviceType.ToString());
         text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
         text_writer.WriteElementString("Length", XmlConvert.ToString(m_Length));
         text_writer.WriteElementString("K", XmlConvert.ToString(m_K));
         text_writer.WriteElementString("KuhnerVarType", m_KuhnerVarType);
      }

     

      public Guid DriverGuid
      {
         get { return StrikeUpdateDriver.DriverGUID; }
      }

      public string ReadAddressString
      {
         get
         {
            // Example: Offset 4 and Length 2 give "#O4.L2".
            return string.Format("#O{0}.L{1}", m_Offset, m_Length);
         }
      }

      /// <summary>
      /// Copies all five fields; a new field must also be added here, in the save method and in the
      /// load switch.
      /// </summary>
      public ICommunicationParameters CloneCommunicationParameters()
      {
         StrikeHWAddress clone = new StrikeHWAddress();

         clone.DeviceType = m_DeviceType;
         clone.Length = m_Length;
         clone.Offset = m_Offset;
         clone.K = m_K;
         clone.KuhnerVarType = m_KuhnerVarType;


         return clone;
      }

      public void GetAddressStrings(out string read_address, out string write_address)
      {
         read_address = ReadAddressString;
         write_address = WriteAddressString;
      }

      public string WriteAddressString
      {
         get { return "ReadOnly"; }
      }

      public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
      {
         // Defaults are set first, so any element that is missing, empty or fails to parse leaves
         // Strike, 0, 0, an empty string and 0.0.
         m_DeviceType = DeviceType.Strike;
         m_Offset = 0;
         m_Length = 0;
         m_KuhnerVarType = string.Empty;
         m_K=0.0;

         while (Auxiliary.ReadAndMoveToContent(commParamsReader))
         {
            // Self-closing elements are skipped and keep their defaults.
            if (commParamsReader.NodeType== XmlNodeType.Element && !commParamsReader.IsEmptyElement)
            {
               switch (commParamsReader.LocalName)
               {
                  case "DeviceType":
                     // A parse failure is swallowed, leaving the default already assigned.
                     try
                     {
                        m_DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), commParamsReader.ReadString());
                     }
                     catch { }
                     break;
                  case "Offset":
                     try
                     {
                        m_Offset = XmlConvert.ToInt32(commParamsReader.ReadString());
                     }
                     catch { }
                     break;
                  case "Length":
                     try
                     {
                        m_Length = XmlConvert.ToInt32(commParamsReader.ReadString());
                     }
                     catch { }
                     break;
                  case "K":
                     try
                     {
                        m_K = XmlConvert.ToDouble(commParamsReader.ReadString());
                     }
                     catch { }
                     break;
                  case "KuhnerVarType":
                     try
                     {
                        m_KuhnerVarType = commParamsReader.ReadString();
                     }
                     catch { }
                     break;
                  default:
                     break;
               }
            }
            // Loading stops at the closing CommParams tag; without it, reading goes on until
            // ReadAndMoveToContent returns false.
            if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
               return;

         }
      }

      public CommunicationDataTypeDescription GetTypeDescription()
      {
         // No type description is supplied, so callers get the struct's default value.
         return default(CommunicationDataTypeDescription);
      }

      #endregion
   }
}
