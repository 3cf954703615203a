/*
 * Metadata contract exposing three arrays: gadget types, type ids and two-way flags.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public interface IHmiGadgetTypeSwitchMetadata
    {
        System.Type[] GadgetTypes
        {
            get;
        }

        string[] TypeIds
        {
            get;
        }

        bool[] TwoWay
        {
            get;
        }
    }
}
