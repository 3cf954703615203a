using System.Diagnostics;
using System.CodeDom.Compiler;

namespace RALROVO.AlvoTix.Engine.Properties
{

	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
	internal sealed class Settings : System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)System.Configuration.ApplicationSettingsBase.Synchronized(new Settings()));

		public static Settings Default {
			get {
				return defaultInstance;
			}
		}

		[DebuggerNonUserCode, System.Configuration.ApplicationScopedSettingAttribute(), System.Configuration.DefaultSettingValueAttribute("http://localhost:8530/AlvoTixProxy"), System.Configuration.SpecialSettingAttribute(System.Configuration.SpecialSetting.WebServiceUrl)]
		public string RALROVO_AlvoTix_Engine_AlvoTixProxy_AlvoTixProxyAccess {
			get {
				return ((string)(this["RALROVO_AlvoTix_Engine_AlvoTixProxy_AlvoTixProxyAccess"]));
			}
		}

		[DebuggerNonUserCode, System.Configuration.ApplicationScopedSettingAttribute(), System.Configuration.DefaultSettingValueAttribute("http://192.168.1.200:8511/JalmeDorAlarmServer"), System.Configuration.SpecialSettingAttribute(System.Configuration.SpecialSetting.WebServiceUrl)]
		public string RALROVO_AlvoTix_Engine_AlarmServer_AlarmServerAccess {
			get {
				return ((string)(this["RALROVO_AlvoTix_Engine_AlarmServer_AlarmServerAccess"]));
			}
		}
	}
}
