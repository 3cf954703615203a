/*
 * Declares the V3 SCADA client contract and its dependency-injection registration. AddSCADAClient
 * hands the configuration section, init options and settings interceptor to the shared generic
 * client registration, binding ISCADAClient to SCADAClient with SCADAClientSettings. Every
 * _Execute call takes a RequestV3 payload and a cancellation token and returns an ApiCallerResult
 * wrapping a ResponseV3.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RALROVO.Service.Client.ApiCaller;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Client.V3;

// V3
public static class SCADAClientExtensions
{
    /// <summary>
    /// Both optional arguments default to null and are forwarded unchanged; the interceptor is
    /// typed to receive the SCADAClientSettings instance.
    /// </summary>
    public static IServiceCollection AddSCADAClient(this IServiceCollection services, IConfigurationSection clientConfigurationSection, ClientInitOptions initOptions = null, Action<SCADAClientSettings> settingsInterceptor = null)
    {
        return BaseClientExtensions.AddClient<ISCADAClient, SCADAClient, SCADAClientSettings>(services, clientConfigurationSection, initOptions, settingsInterceptor);
    }
}

// V3
public class SCADAClientSettings : BaseClientSetting
{
}

// V3
public class SCADACollectionReaderOptions
{
    /// <summary>
    /// These fields make up the options argument of GetAlarmSettings_ReadAll, together with the two
    /// duplicate-handling flags below.
    /// </summary>
    public int Count;
    public bool SkipDuplications;
    public bool ThrowIfCannotSkipDuplications;
}

// V3
public class SCADADictionaryReaderOptions
{
    /// <summary>
    /// Carries only a Count, without the duplicate-handling flags of SCADACollectionReaderOptions.
    /// </summary>
    public int Count;
}

// V3

public interface ISCADAClient : IBaseClient
{
    Task<ApiCallerResult<ResponseV3<CreateAlarmSettingsResponse>>> CreateAlarmSettings_Execute(RequestV3<CreateAlarmSettingsRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<DeleteAlarmSettingsResponse>>> DeleteAlarmSettings_Execute(RequestV3<DeleteAlarmSettingsRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<IEnumerable<AmDatapointAlarmSettings>>>> GetAlarmSettings_Execute(RequestV3<GetAlarmSettingsRequest> request, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike GetAlarmSettings_Execute, which returns the whole IEnumerable inside one result, this
    /// form exposes the alarm settings as an IAsyncEnumerable.
    /// </summary>
    IAsyncEnumerable<AmDatapointAlarmSettings> GetAlarmSettings_ReadAll(RequestV3<GetAlarmSettingsRequest> request, SCADACollectionReaderOptions options, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<ResetAlarmSettingsResponse>>> ResetAlarmSettings_Execute(RequestV3<ResetAlarmSettingsRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<UpdateAlarmSettingsResponse>>> UpdateAlarmSettings_Execute(RequestV3<UpdateAlarmSettingsRequest> request, CancellationToken cancellationToken);
    /// <summary>
    /// The project lifecycle calls share one request/response shape, and the interface itself
    /// imposes no order among reload, start, stop and unload.
    /// </summary>
    Task<ApiCallerResult<ResponseV3<ReloadProjectDataResponse>>> ReloadProjectData_Execute(RequestV3<ReloadProjectDataRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<ReloadProjectPropertiesResponse>>> ReloadProjectProperties_Execute(RequestV3<ReloadProjectPropertiesRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<StartProjectResponse>>> StartProject_Execute(RequestV3<StartProjectRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<StopProjectResponse>>> StopProject_Execute(RequestV3<StopProjectRequest> request, CancellationToken cancellationToken);
    Task<ApiCallerResult<ResponseV3<UnloadProjectResponse>>> UnloadProject_Execute(RequestV3<UnloadProjectRequest> request, CancellationToken cancellationToken);
}
