namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The token ids of the BACnet variable properties in the BACnet code page
    /// (PropertyGridRulesBacnetProperties.BacnetMetadataCodePage) of the project's metadata document, as
    /// 340's SectionContent gives code page 2's. No part gives the values: chosen here from 0x05 up, clear
    /// of the attributes the BACnet server deploy registers in that page (0x05 bacnetName, 0x07
    /// bacnetNotificationClass); tags and attributes count apart.
    /// </summary>
    public enum MetadataSectionPropertyVersion01 : byte
    {
        // tags
        BacnetStateTexts = 0x05,
        BacnetStateText = 0x06,
        // attributes
        BacnetUnitId = 0x06,
        BacnetNumberOfStates = 0x08,
    }
}
