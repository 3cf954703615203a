/*
 * Exposes the settings of a GSM alarm channel as read-only display properties that each read
 * straight from the wrapped item. When the wrapped item reports a changed property, the view
 * raises change notifications under its own property names, so bindings refresh.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    public class AlarmChannelGsmParametersView : AlarmChannelParametersView
    {
        public ushort PortNumber => AlarmChannelGsmParameters.PortNumberProperty.Get(WrappedItem);

        /// <summary>
        /// Casting to uint before ToString makes the text the numeric value, such as 9600, rather
        /// than the stored type's own text form.
        /// </summary>
        public string BaudRate => ((uint)AlarmChannelGsmParameters.BaudRateProperty.Get(WrappedItem)).ToString();

        public string DataBits => AlarmChannelGsmParameters.DataBitsProperty.Get(WrappedItem).ToString();

        /// <summary>
        /// Parity and StopBits go through GetLocalized for display text, unlike DataBits, which
        /// uses plain ToString.
        /// </summary>
        public string Parity => LocalizationExtensions.GetLocalized(AlarmChannelGsmParameters.ParityProperty.Get(WrappedItem));

        public string StopBits => LocalizationExtensions.GetLocalized(AlarmChannelGsmParameters.StopBitsProperty.Get(WrappedItem));

        public AlarmChannelGsmCommand[] Commands => AlarmChannelGsmParameters.CommandsProperty.Get(WrappedItem);

        public AlarmChannelGsmParametersView(AlarmChannelGsmParameters parameters) : base(parameters)
        {
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Calling the base first keeps notifications for the inherited properties working.
            base.OnWrappedItemPropertyChanged(propertyName);

            // Each check compares the incoming name with the definition's Name, and the checks are
            // independent. A name that matches none of them raises nothing here.
            if (propertyName == ((PropertyDefinitionBase)AlarmChannelGsmParameters.PortNumberProperty).Name)
                RaisePropertyChanged(nameof(PortNumber));

            if (propertyName == ((PropertyDefinitionBase)AlarmChannelGsmParameters.BaudRateProperty).Name)
                RaisePropertyChanged(nameof(BaudRate));

            if (propertyName == ((PropertyDefinitionBase)AlarmChannelGsmParameters.DataBitsProperty).Name)
                RaisePropertyChanged(nameof(DataBits));

            if (propertyName == ((PropertyDefinitionBase)AlarmChannelGsmParameters.ParityProperty).Name)
                RaisePropertyChanged(nameof(Parity));

            if (propertyName == ((PropertyDefinitionBase)AlarmChannelGsmParameters.StopBitsProperty).Name)
                RaisePropertyChanged(nameof(StopBits));

            if (propertyName == ((PropertyDefinitionBase)AlarmChannelGsmParameters.CommandsProperty).Name)
                RaisePropertyChanged(nameof(Commands));
        }
    }
}
