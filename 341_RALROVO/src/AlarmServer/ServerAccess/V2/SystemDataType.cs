/*
 * Lists four system data transfers: configuration or client data, downloaded or uploaded.
 */
namespace RALROVO.AlarmServer.ServerAccess.V2
{
    internal enum SystemDataType
    {
        DownloadConfiguration,
        DownloadClientData,
        UploadConfiguration,
        UploadClientData
    }
}
