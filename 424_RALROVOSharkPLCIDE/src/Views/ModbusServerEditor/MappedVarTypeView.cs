/*
 * A read-only view model that shows the type name of the variable mapped to a Modbus data point
 * `Item`. `Value` resolves `ModbusDataPointParameters.MappedVariableProperty` on the item's
 * parameters each time it is read. It falls back to a translated "n/a" when no variable is mapped
 * or the reference is unresolved. A subscription to the current parameters raises "Value" when the
 * mapping changes, and it is rebuilt whenever the item's parameters object is replaced.
 * Assignments to `Value` are ignored, and `ValueEditor` is always null.
 */
using System;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    public class MappedVarTypeView : ModelViewModel<Item>, IDisposable
    {
        /// <summary>
        /// Handle for the mapping-change handler on the current parameters object; it is null when
        /// the item has no parameters.
        /// </summary>
        private IDisposable m_ParametersSubscription;
    

        public string Value
        {
            get
            {
                // Because of the `as` cast, parameters that are missing, or are not Modbus
                // parameters, are replaced on the item by a fresh `ModbusDataPointParameters`.
                var parameters = DataPointProperties.DataPointParameters.Get(this.WrappedItem) as ModbusDataPointParameters;
                if (parameters == null)
                {
                    parameters = new ModbusDataPointParameters();
                    DataPointProperties.DataPointParameters.Set(this.WrappedItem, parameters);
                }

                var varRef = ModbusDataPointParameters.MappedVariableProperty.Get(parameters);
                // An unresolved reference has no usable element, so it is shown as "n/a" instead
                // of being dereferenced.
                if (varRef == null ||
                    !varRef.IsResolved)
                    return GT.@_("n/a");

                return varRef.Element.Type.FullNameIdentifier.OptEscapedValue;

            }
            set
            {
            }
        }


        public ApplicationModel.IViewModel ValueEditor
        {
            get { return null; }
        }


        public MappedVarTypeView(Item wrappedItem) : base(string.Empty, wrappedItem)
        {
            var parameters = DataPointProperties.DataPointParameters.Get(this.WrappedItem);
            if (parameters != null)
                m_ParametersSubscription = parameters.AddPropertyChangedHandler(OnParametersPropertyChanged);
        }


        private void OnParametersPropertyChanged(DataPointParameters parameters, string propertyName)
        {
            // Only changes to the mapped variable affect the shown type name.
            if (propertyName == ModbusDataPointParameters.MappedVariableProperty.Name)
                this.RaisePropertyChanged("Value");
        }


        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // The old subscription is released first, so the handler follows only the parameters
            // object currently on the item.
            if (propertyName == DataPointProperties.DataPointParameters.Name)
            {
                if (m_ParametersSubscription != null)
                {
                    m_ParametersSubscription.Dispose();
                    m_ParametersSubscription = null;
                }
                var parameters = DataPointProperties.DataPointParameters.Get(this.WrappedItem);
                if (parameters != null)
                    m_ParametersSubscription = parameters.AddPropertyChangedHandler(OnParametersPropertyChanged);
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            if (m_ParametersSubscription != null)
            {
                m_ParametersSubscription.Dispose();
                m_ParametersSubscription = null;
            }
        }

        #endregion
    }
}
