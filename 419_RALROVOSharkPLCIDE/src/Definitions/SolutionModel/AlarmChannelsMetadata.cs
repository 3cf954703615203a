using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>Container class for alarm channels metadata</summary>
    public static class AlarmChannelsMetadata
    {
        /// <summary>AlarmChannels</summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_AlarmsChannelMetadata = MetadataDefinition.Create(AlarmChannels.AlarmChannelsProperty
                                                                       , new object[] {
                                                                            MetadataProperties.HideInPropertyGrid, true
                                                                      });
    }
}
