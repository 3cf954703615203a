/*
 * Wraps a VariableModel in a view model for chart use and keeps the VariableProbe it came from,
 * whose Variable becomes the wrapped item.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Services.SclSupport;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.Core.Debugging;
using RALROVO.SharkPLC.IDE.View.Services.VariableLogging.DataSeriesModel;
using RALROVO.ApplicationModel.View.Services.VariableLogging.DataSeriesModel;


namespace RALROVO.SharkPLC.IDE.Views
{
    public class ChartVariableModelView : RALROVO.ApplicationModel.View.ModelViewModel<RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel>, IPriorityDebugItem, IActivable
    {
        #region Properties

        public bool IsActive
        {
            get 
            {
                // Every read returns true and the setter discards its value, so IActivable cannot
                // switch this view off.
                return true;
            }
            set
            {

            }
        }

        /// <summary>
        /// Gets the target variable probe which has assigned this variable.
        /// </summary>
        public VariableProbe Probe { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// The probe must not be null, because its Variable is read for the base call before the
        /// constructor body runs; the base also receives the key "default".
        /// </summary>
        public ChartVariableModelView(VariableProbe probe)
            : base("default", probe.Variable)
        {
            Probe = probe;
        }

        #endregion

        #region IPriorityDebugItem

        /// <summary>
        /// Gets the variable model of this variable model view.
        /// </summary>
        public VariableModel VariableModel { get { return WrappedItem; } }

        #endregion
    }
}
