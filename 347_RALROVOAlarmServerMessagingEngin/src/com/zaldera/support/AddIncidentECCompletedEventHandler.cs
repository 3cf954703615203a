namespace RALROVO.AlarmServer.Messaging.EngineV2.com.zaldera.support {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddIncidentECCompletedEventHandler(object sender, AddIncidentECCompletedEventArgs e);
}
