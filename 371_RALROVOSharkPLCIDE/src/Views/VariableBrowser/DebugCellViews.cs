using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Views.Utility;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    // The debug columns' cells of the variable browser, the watch and the structured value editor (371's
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
    /// The variable's value read from the controller, and whether the controller has it in manual mode or
    /// in communication error (the flags of its root variable's value node, for 369's ports).
    /// </summary>
    public class ValueView : ViewModelBase, IVariableRuntimeInfoView, IDisposable
    {
        private VariableFlagsModel m_Flags;
        private IDisposable m_FlagsSubscription;

        public Item Controller { get; }
        public VariableModel VariableModel { get; }

        public ValueView(VariableModel variableModel, Item controller)
        {
            VariableModel = variableModel;
            Controller = controller;
            if (variableModel != null && controller != null)
                SetFlags(VariableFlagsModel.GetCreate(variableModel.VariableModelParentOrSelf, controller));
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

        public bool IsInManualMode => m_Flags != null && m_Flags.HasFlag(VariableFlags.ManualMode);

        public bool IsInCommError => m_Flags != null && m_Flags.HasFlag(VariableFlags.CommError);

        public void OnVariableValueNodeChanged(Item controller, VariableModel variableModel, VariableValueNode node)
        {
            if (controller != Controller)
                return;
            if (node != null && node.Flags != m_Flags)
                SetFlags(node.Flags);
            RaisePropertyChanged(nameof(Value));
        }

        private void SetFlags(VariableFlagsModel flags)
        {
            m_FlagsSubscription?.Dispose();
            m_Flags = flags;
            m_FlagsSubscription = flags?.AddPropertyChangedHandler(_ =>
            {
                RaisePropertyChanged(nameof(IsInManualMode));
                RaisePropertyChanged(nameof(IsInCommError));
            }, nameof(VariableFlagsModel.Value));
            RaisePropertyChanged(nameof(IsInManualMode));
            RaisePropertyChanged(nameof(IsInCommError));
        }

        public void Dispose()
        {
            m_FlagsSubscription?.Dispose();
            m_FlagsSubscription = null;
        }
    }
}
