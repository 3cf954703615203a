/*
 * A view model that shows and edits the one-based Modbus register number of a data point `Item`.
 * `Value` and the lazily built `ValueEditor` both read and write
 * `ModbusDataPointParameters.RegisterProperty` on the item's current `DataPointParameters`. They
 * convert between the zero-based stored register and the one-based number shown. A subscription to
 * that parameters object raises "Value" when the register changes. When the item's parameters
 * object is replaced, the subscription and the editor are rebuilt for the new instance.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;



namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{

    public class ElementAddressValueView : ModelViewModel<Item>, IDisposable
    {
        /// <summary>
        /// Handle for the register-change handler on the current parameters object; it is null when
        /// the item has no parameters.
        /// </summary>
        private IDisposable m_ParametersSubscription;
        /// <summary>
        /// Deferred editor bound to one specific parameters instance; it is null when the item has
        /// no parameters.
        /// </summary>
        private Lazy<ApplicationModel.IViewModel> m_ValueEditorLazy;

        /// <summary>
        /// The register is stored zero-based and shown one-based: a stored 0 reads as 1, and
        /// setting 5 stores 4.
        /// </summary>
        public uint Value
        {
            get
            {
                // If the item has no parameters yet, a fresh `ModbusDataPointParameters` is
                // created and attached to the item before the register is read.
                DataPointParameters parameters = this.Parameters;
                if (parameters == null)
                {
                    parameters = new ModbusDataPointParameters();
                    DataPointProperties.DataPointParameters.Set(this.WrappedItem, parameters);
                }
                return ModbusDataPointParameters.RegisterProperty.Get(parameters) + 1u;
            }
            set
            {
                ModbusDataPointParameters.RegisterProperty.Set(this.Parameters, (ushort)(value - 1));

            }
        }


        public ApplicationModel.IViewModel ValueEditor
        {
            // It returns null when there were no parameters at the last rebuild or after disposal;
            // the grid is only generated on first read.
            get { return m_ValueEditorLazy != null ? m_ValueEditorLazy.Value : null; }
        }


        public DataPointParameters Parameters
        {
            get { return DataPointProperties.DataPointParameters.Get(this.WrappedItem); }
        }


        public ElementAddressValueView(Item o) : base(string.Empty, o)
        {
            var parameters = this.Parameters;
            UpdateValueEditor(parameters);
            if (parameters != null)
                m_ParametersSubscription = parameters.AddPropertyChangedHandler(OnParametersPropertyChanged, string.Empty);
        }


        /// <summary>
        /// The lambdas capture this exact `parameters` instance, so the editor must be rebuilt
        /// whenever the item's parameters object is replaced. Otherwise it would keep editing the
        /// old one.
        /// </summary>
        private void UpdateValueEditor(DataPointParameters parameters)
        {
            // Only an editor that was actually created and is disposable needs releasing; an
            // unread `Lazy` has nothing to clean up.
            if (m_ValueEditorLazy != null && m_ValueEditorLazy.IsValueCreated && m_ValueEditorLazy.Value is IDisposable)
                ((IDisposable) m_ValueEditorLazy.Value).Dispose();

            if (parameters == null)
                m_ValueEditorLazy = null;
            else
            {
                // The getter and setter repeat the one-based mapping of `Value`, so the grid shows
                // the same number as `Value`.
                m_ValueEditorLazy = new Lazy<ApplicationModel.IViewModel>(() =>
                    SimplePropertyGrid.GenerateSingle(
                        this.WrappedItem,
                        parameters,
                        ModbusDataPointParameters.RegisterProperty.Name,
                        x => ModbusDataPointParameters.RegisterProperty.Get(parameters) + 1u,
                        (x, value) => ModbusDataPointParameters.RegisterProperty.Set(parameters, (ushort) (value - 1)),
                        1u,
                        0U | PropertyFlags.IsReferenced
                                | PropertyFlags.IsReadOnly,
                        new CommonWrappingRules<object>(),
                        new SimplePropertyGridRules<uint>()
                        {
                            View =
                                new EditablePropertyViewWrapper<uint>(
                                    new SimplePropertyView<uint>(this.WrappedItem, null), null, null)
                        }

                    ));
            }
            // Bindings must re-read `ValueEditor` because its instance has changed or become null.
            this.RaisePropertyChanged("ValueEditor");
        }


        private void OnParametersPropertyChanged(DataPointParameters parameters, string propertyName)
        {
            // Only register changes matter here; other parameter properties do not affect `Value`.
            if (propertyName == ModbusDataPointParameters.RegisterProperty.Name)
                this.RaisePropertyChanged("Value");
        }


        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // The old subscription is dropped before the new parameters are read, so no handler
            // stays attached to a replaced instance.
            if (propertyName == DataPointProperties.DataPointParameters.Name)
            {
                if (m_ParametersSubscription != null)
                {
                    m_ParametersSubscription.Dispose();
                    m_ParametersSubscription = null;
                }
                var parameters = this.Parameters;
                UpdateValueEditor(parameters);
                if (parameters != null)
                    m_ParametersSubscription = parameters.AddPropertyChangedHandler(OnParametersPropertyChanged);
            }                
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
                
            // Two views count as equal when their one-based register numbers match. Reading
            // `Value` on either may attach new parameters to its item.
            if (obj is ElementAddressValueView && ((ElementAddressValueView) obj).Value == this.Value)
                return true;
            
            return base.Equals(obj);
        }


        #region IDisposable Members

        /// <summary>
        /// Releases the subscription and any created editor. Clearing the lazy field makes
        /// `ValueEditor` return null afterwards.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_ParametersSubscription != null)
            {
                m_ParametersSubscription.Dispose();
                m_ParametersSubscription = null;
            }
            if (m_ValueEditorLazy != null && m_ValueEditorLazy.IsValueCreated && m_ValueEditorLazy.Value is IDisposable)
                ((IDisposable) m_ValueEditorLazy.Value).Dispose();
            m_ValueEditorLazy = null;
        }

        #endregion
    }
}
