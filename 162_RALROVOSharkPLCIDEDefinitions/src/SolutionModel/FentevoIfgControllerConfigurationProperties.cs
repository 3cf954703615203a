namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Типы предопределённых конфигураций контроллера
    /// </summary>
    public static class FentevoIfgControllerConfigurationProperties
    {
        /// <summary>
        /// Тип конфигурации
        /// </summary>
        public const string FentevoIfgRuntimeParametersTypeKey = "config.param.fentevo.ifg";

        /// <summary>
        /// Определение параметра "Параметры запуска"
        /// </summary>
        [ItemDefinition, Definition(FentevoIfgRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty =
            PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.RuntimeProperty, (RuntimePartParameters)null,
                                               x => new RuntimePartParameters());

        /// <summary>
        /// Определение параметра "Дата и время контроллера"
        /// </summary>
        [ItemDefinition, Definition(FentevoIfgRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty =
            PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.DateTimeProperty, (DateTimeParameters)null,
                                               x => new DateTimeParameters());

        /// <summary>
        /// Определение параметра "Настройка элементов памяти контроллера"
        /// </summary>
        [ItemDefinition, Definition(FentevoIfgRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty =
            PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.StorageProperty, (StorageParameters)null,
                                               x => new StorageParameters());
    }
}
