/*
 * Exposes the SMTP settings of a wrapped AlarmChannelSmtpParameters item as read-only properties
 * and forwards the item's change notifications so that bound views refresh. Each getter reads
 * through its static property descriptor on every access, so nothing is cached in the view. When
 * the item changes, OnWrappedItemPropertyChanged matches the descriptor name and raises the view
 * property of the same meaning.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
   public class AlarmChannelSmtpParametersView : AlarmChannelParametersView
   {
      public string Host { get { return AlarmChannelSmtpParameters.HostProperty.Get(this.WrappedItem); } }
      public UInt16 Port { get { return AlarmChannelSmtpParameters.PortProperty.Get(this.WrappedItem); } }
      public bool UseAuthentication { get { return AlarmChannelSmtpParameters.UseAuthenticationProperty.Get(this.WrappedItem); } }
      public string Username { get { return AlarmChannelSmtpParameters.UsernameProperty.Get(this.WrappedItem); } }
      public string Password { get { return AlarmChannelSmtpParameters.PasswordProperty.Get(this.WrappedItem); } }

      public AlarmChannelSmtpParametersView(AlarmChannelSmtpParameters parameters) : base(parameters)
      {
      }

      /// <summary>
      /// Each check is a separate if, so a name that matches no descriptor raises nothing here
      /// beyond what the base call does. The view names are literal strings and must stay in step
      /// with the property names declared above.
      /// </summary>
      protected override void OnWrappedItemPropertyChanged(string propertyName)
      {
         base.OnWrappedItemPropertyChanged(propertyName);

         if (propertyName == AlarmChannelSmtpParameters.HostProperty.Name)
            base.RaisePropertyChanged("Host");
         if (propertyName == AlarmChannelSmtpParameters.PortProperty.Name)
            base.RaisePropertyChanged("Port");
         if (propertyName == AlarmChannelSmtpParameters.UseAuthenticationProperty.Name)
            base.RaisePropertyChanged("UseAuthentication");
         if (propertyName == AlarmChannelSmtpParameters.UsernameProperty.Name)
            base.RaisePropertyChanged("Username");
         if (propertyName == AlarmChannelSmtpParameters.PasswordProperty.Name)
            base.RaisePropertyChanged("Password");
      }
   }
}
