namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Gadget bound to a variable link for publishing or subscribing.
    /// </summary>
    public interface IHmiLinkedGadget
    {
        /// <summary>
        /// Related variable for publishing/subscribing.
        /// </summary>
        IHmiLinkBase Link
        {
            get;
        }
    }
}
