namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// A gadget of an HMI page or template (text gadgets, graphic gadgets, data-point table
    /// gadgets): the target the HMI property default-value generators and link extraction work on.
    /// </summary>
    public interface IHmiGadget
    {
    }
}
