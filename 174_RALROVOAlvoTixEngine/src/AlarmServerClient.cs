namespace RALROVO.AlvoTix.Engine
{
    /// <summary>
    /// The runtime's client of the alarm server (CONNECT_TO_ALARM_SERVER). It is not rebuilt: the
    /// SOAP proxy it would talk through (AlarmServer/, left out of the build) lacks its data
    /// contracts, so creating one fails and the device runs without it (status variable -2), as
    /// when the connection is not configured.
    /// </summary>
    internal class AlarmServerClient
    {
        public AlarmServerClient(AlvoTixDevice device, string user, string password, string[] url_list, string rt_id,
            string instance_id, string instance_name, string forced_user, string definition_file_path,
            string http_proxy, string http_proxy_user_name, string http_proxy_password, string http_proxy_domain)
        {
            throw new System.NotSupportedException("The alarm server client is not part of this build.");
        }

        public void Start() { }

        public void Stop() { }
    }
}
