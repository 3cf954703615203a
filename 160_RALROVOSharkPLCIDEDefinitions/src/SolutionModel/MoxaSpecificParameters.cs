/*
 * Holds the two switches that turn the controller's SSH and Telnet services on or off. Both
 * default to false and are persisted with the project. The get parameters task fills them from the
 * controller's document, and the set parameters task writes them back.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class MoxaSpecificParameters : Parameters
    {
        public MoxaSpecificParameters()
        {

        }

        /// <summary>
        /// The key string is the property's identity for persistence, so changing it affects how
        /// the value is saved and loaded.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MoxaSpecificParameters))]
        public static readonly PropertyDefinitionBase<bool> SshServerEnableProperty = PropertyDefinitions.DefineSimple<bool>(
          "MoxaSpecific.SshService.SshEnable",
          false,
          null,
          PropertyFlags.None | PropertyFlags.IsPersistent | PropertyFlags.NoProjectToController | PropertyFlags.AssociatedBuildResult
          );


        /// <summary>
        /// Shares the flags of the SSH switch.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(MoxaSpecificParameters))]
        public static readonly PropertyDefinitionBase<bool> TelnetServerEnableProperty = PropertyDefinitions.DefineSimple<bool>(
          "MoxaSpecific.TelnetService.TelnetEnable",
          false,
          null,
          PropertyFlags.None | PropertyFlags.IsPersistent | PropertyFlags.NoProjectToController | PropertyFlags.AssociatedBuildResult
          );
    }
}
