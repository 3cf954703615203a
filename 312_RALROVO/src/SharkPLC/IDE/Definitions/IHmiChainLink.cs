/*
 * A link that wraps another link, exposed through InnerLink.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiChainLink : IHmiLinkBase
    {
        HmiLinkBase InnerLink { get; }
    }
}
