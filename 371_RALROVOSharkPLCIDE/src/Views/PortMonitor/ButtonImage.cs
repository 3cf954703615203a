/*
 * Enabled and disabled image strings for one button.
 */
namespace RALROVO.SharkPLC.IDE.Views.PortMonitor {
    public class ButtonImage {

        public string EnabledImage {
            get; set;
        }

        public string DisabledImage {
            get; set;
        }

    }
}
