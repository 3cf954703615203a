namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://203.0.113.10:9876/RalrovoDbAccess")]
        public string RALROVO_JalmeDor_SCADA_Runtime_Drivers_Shared_TorsaRix_HistoryReference_HistoryDbAccessService {
            get {
                return ((string)(this["RALROVO_JalmeDor_SCADA_Runtime_Drivers_Shared_TorsaRix_HistoryReference_HistoryDbAccessService"]));
            }
        }
    }
}
