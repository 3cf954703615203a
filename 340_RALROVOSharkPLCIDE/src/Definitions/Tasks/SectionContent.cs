namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The token ids of the common variable properties in code page 2 of the project's
    /// metadata document (DeployTaskProjectMetadataCommonMetadataPropertiesExports, registered through
    /// AddNewToken by SetupImage). No part gives the values: they are chosen here, one per property,
    /// from 0x05 up, as code page 0 starts, clear of the WBXML global tokens AddNewToken refuses.
    /// </summary>
    public enum SectionContent : byte
    {
        VariableMinValue = 0x05,
        VariableMaxValue = 0x06,
        VariableStep = 0x07,
        VariableDecimalPlaces = 0x08,
        VariableTrueText = 0x09,
        VariableFalseText = 0x0A,
        VariableUnit = 0x0B,
    }
}
