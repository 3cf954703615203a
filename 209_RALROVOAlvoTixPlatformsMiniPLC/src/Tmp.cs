namespace RALROVO.AlvoTix.Platforms.MiniPLC {
class DeviceDescription {}
class ProgressForm : System.Windows.Forms.Form { public ProgressForm(System.Windows.Forms.Form o){} }
}
