/*
 * Contract for request objects that register validators and validate themselves against a
 * RalrovoValidationContext; the delegate types match those two shapes, one also taking the typed
 * request.
 */
using System.Dynamic;

using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROVO.Core2.Rest.Validation {
    public delegate void DCustomRegisterValidators(RalrovoValidationContext ctx);

    public delegate void DCustomValidate<TReq>(RalrovoValidationContext ctx, TReq request);

    public interface IRalrovoValidatable {
        void RegisterValidators(RalrovoValidationContext ctx);

        void Validate(RalrovoValidationContext ctx);
    }
}
