/*
 * A link whose target is reached through a deferred reference, not held directly.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiDeferredLink : IHmiLinkBase
    {
        IDeferredReference Reference { get; }
    }
}
