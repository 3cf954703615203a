/*
 * Contract for a server engine: start and stop asynchronously, report channel information and
 * operation parameters, check channel credentials, and set a channel's client configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.DataSpy.Server.Shared
{
    public interface IDssEngine : IDisposable
    {
        Task StartAsync();
        Task StopAsync();

        IList<ChannelInfo> GetChannelInformation();

        OperationParameters GetOperationParameters();

        bool CheckChannelCredentials(ChannelIdAndCredentials credentials);

        void SetClientConfiguration(string currentChannelId, ClientEngineConfiguration configuration);
    }
}
