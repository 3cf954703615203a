/*
 * Declares the gadget-level property that records where a concrete gadget's property values come
 * from. Each gadget gets a fresh HmiPropertyInheritanceInfo by default, and the value is
 * persisted, serialized and copied on clone.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Solution;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class HmiGadgetBaseProperties
    {
        #region Gadget metadata

        /// <summary>
        /// Describes origins of concrete gadget properties
        /// </summary>
        public static readonly PropertyDefinitionBase<HmiPropertyInheritanceInfo> PropertyInheritanceInfo = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.GadgetBaseProperties.PropertyInheritanceInfo",
            null,
            _ => HmiPropertyInheritanceInfo.Create(),
            PropertyFlags.ShouldPersist | PropertyFlags.ShouldSerialize | PropertyFlags.ShouldClone);

        #endregion
    }
}
