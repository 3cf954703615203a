/*
 * Wraps an AlarmChannelParameters item in a view model under the "default" key;
 * AlarmChannelSmtpParametersView builds on it for SMTP channels.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
   public class AlarmChannelParametersView : ModelViewModel<AlarmChannelParameters>
   {
      public AlarmChannelParametersView(AlarmChannelParameters parameters)
                                    : base("default", parameters)
      {
      }
   }
}
