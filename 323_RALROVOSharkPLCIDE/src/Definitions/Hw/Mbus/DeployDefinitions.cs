namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Mbus
{
    using System;

    /// <summary>
    /// Class that holds deploy mbus definitions.
    /// </summary>
    public static class DeployDefinitions
    {
        #region Public default contsants

        /// <summary>
        /// Section version.
        /// </summary> 
        public const Byte ExecutableImageMbusSectionVersion = 0x05;

        #endregion
    }
}
