namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    using System.Reflection;

    using RALROVO.Drivers.SscpParser;

    /// <summary>
    /// Описание платформ
    /// </summary>
    internal static class FentevoIfgPlatform
    {
        #region IFG

        /// <summary>
        /// Контроллер ifg001
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_Ifg001 = new ResourcePlatform(PlatformId.Ifg, 0x00100,
                                                 SolutionModel.FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey,
                                                 @"ifg001.bin",
                                                 @"ifg001", "ifg001",
                                                 Assembly.GetExecutingAssembly());

        #endregion
    }
}
