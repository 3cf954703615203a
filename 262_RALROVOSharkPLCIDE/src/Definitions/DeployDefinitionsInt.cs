using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Constants used for <see cref="RALROVO.SharkPLC.IDE.Definitions.DeployDefinitions"/>  using internal native datatypes.
    /// </summary>
    public static class DeployDefinitionsInt
    {
        #region sizing constants

        /// <summary>
        /// Version of the serialized lcd menu data.
        /// </summary>
        public const byte ExecutableImageLcdMenuSectionVersion = 1;

        #endregion
    }
}
