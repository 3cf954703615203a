using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    // issue 27: the debug columns' cells of the variable browser, the watch and the structured value editor (371's
    // grid rules), written from those callers: what a cell shows of one variable on one controller. Their WPF
    // templates never came and are not written: WPF does not run here.

    /// <summary>
    /// When the controller last communicated the variable (its runtime info's stamps).
    /// </summary>
    public class StampsView : ViewModelBase
    {
        public Item Controller { get; }
        public VariableModel VariableModel { get; }

        public StampsView(Item controller, VariableModel variableModel)
        {
            Controller = controller;
            VariableModel = variableModel;
        }

        public StampModel Stamps => Controller == null || VariableModel == null ? null
            : VariableRuntimeInfoPropertiesDebug.StampModel.Get(RuntimeInfoManager.Current.Get(Controller, VariableModel));

        public DateTime? LastCommunicated => Stamps?.LastCommunicated;
    }

    /// <summary>
    /// Whether the variable is in manual mode on the controller, as its row reads it.
    /// </summary>
    public class ManualModeView : ViewModelBase
    {
        private readonly VariableView m_RowView;

        public Item Controller { get; }
        public VariableModel VariableModel { get; }

        public ManualModeView(VariableModel variableModel, Item controller, VariableView rowView)
        {
            VariableModel = variableModel;
            Controller = controller;
            m_RowView = rowView;
        }

        public bool IsManualMode => Controller != null && m_RowView.GetManualModeState(Controller);
    }

    /// <summary>
    /// The variable's value read from the controller.
    /// </summary>
    public class ValueView : ViewModelBase
    {
        public Item Controller { get; }
        public VariableModel VariableModel { get; }

        public ValueView(VariableModel variableModel, Item controller)
        {
            VariableModel = variableModel;
            Controller = controller;
        }

        /// <summary>The value as text (empty while none is read); the ST editor's watches print it.</summary>
        public string Value
        {
            get
            {
                var value = RuntimeInfoManager.Current.Get(Controller, VariableModel)?.Value;
                return value?.Type == null ? string.Empty : value.Format();
            }
        }
    }
}
