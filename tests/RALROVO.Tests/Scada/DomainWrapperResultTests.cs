using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.DomainWrapper.Client;
using RALROVO.Service.Shared.Rest.V3;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// The domain wrapper client (350) the SCADA server checks credentials through turns a DS2
    /// domain server's result (the codes 261's server sends) into the V3 result its callers read.
    /// </summary>
    public class DomainWrapperResultTests
    {
        static ResultV3 Convert(DomainExceptionType code) =>
            DomainWrapperClient.ConvertDs2Result(new GlobalResult { Result = (uint)code, ResultStr = code.ToString() });

        [Fact]
        public void Ds2ResultCodesBecomeTheirV3Codes()
        {
            Assert.Equal((int)V3BaseResultCode.Ok, Convert(DomainExceptionType.OK).Code);
            Assert.Equal((int)V3BaseResultCode.TokenExpired, Convert(DomainExceptionType.TOKEN_EXPIRED).Code);
            Assert.Equal((int)V3BaseResultCode.NotExists, Convert(DomainExceptionType.NO_DATA_FOUND).Code);
            // a code the converter does not list, and a missing result
            var blocked = Convert(DomainExceptionType.USR_BLOCKED);
            Assert.Equal((int)V3BaseResultCode.InternalError, blocked.Code);
            Assert.Equal("USR_BLOCKED", blocked.Message);
            Assert.Equal((int)V3BaseResultCode.InternalError, DomainWrapperClient.ConvertDs2Result(null).Code);
        }
    }
}
