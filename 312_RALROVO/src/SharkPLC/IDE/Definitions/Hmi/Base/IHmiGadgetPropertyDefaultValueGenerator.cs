using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Supplies default values for a single property across gadgets.
    /// </summary>
    public interface IHmiGadgetPropertyDefaultValueGenerator
    {
        /// <summary>
        /// The single property this generator produces defaults for.
        /// </summary>
        PropertyDefinitionBase Property
        {
            // Fixed per generator and used to match it against a requested property.
            get;
        }

        /// <summary>
        /// Generate a default value for a gadget + property combination. 
        /// </summary>
        /// <param name="gadget"></param>
        /// <param name="value"></param>
        /// <param name="setInheritanceInfo">True if inheritance information should be set. Inheritance information is relevant for connected templates (otherwise it is not relevant - neither for connected template)</param>
        /// <returns></returns>
        bool GetDefaultValue(IHmiGadget gadget, out object value, bool setInheritanceInfo);
    }
}
