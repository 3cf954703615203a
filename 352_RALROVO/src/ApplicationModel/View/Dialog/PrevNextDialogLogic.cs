using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
    /// <summary>
    /// Written from its callers (the commissioning, detection, value-list and attach wizards of 424 and the
    /// hardware modules): one page of a wizard and how the frame treats it. The flags follow the callers' positional
    /// order: a page that runs an operation in a modal of its own (outerIsModal: progress pages), whether Back
    /// leaves it and by how many pages (a page found after a progress page goes back past it: 2), the last page
    /// (its result ends the wizard), a page without navigation (a file choice that decides itself), and one whose
    /// Next is off until it has a result.
    /// </summary>
    public sealed class PrevNextDialogLogicStage<T>
    {
        public IDialogLogic<T> Dialog { get; }
        public bool OuterIsModal { get; }
        public bool CanGoBack { get; }
        public int BackSteps { get; }
        public bool IsLastStep { get; }
        public bool HideNavButtons { get; }
        public bool AdvanceDisabled { get; }

        internal PrevNextDialogLogicStage(IDialogLogic<T> dialog, bool outerIsModal, bool canGoBack, int backSteps, bool isLastStep, bool hideNavButtons, bool advanceDisabled)
        {
            Dialog = dialog ?? throw new ArgumentNullException(nameof(dialog));
            OuterIsModal = outerIsModal;
            CanGoBack = canGoBack;
            BackSteps = Math.Max(1, backSteps);
            IsLastStep = isLastStep;
            HideNavButtons = hideNavButtons;
            AdvanceDisabled = advanceDisabled;
        }
    }

    public static class PrevNextDialogLogic
    {
        /// <summary>
        /// A wizard whose pages the factory gives one after another: first with no previous page, then with the page
        /// just left and its result; null ends the wizard with that result.
        /// </summary>
        public static PrevNextDialogLogic<T> Create<T>(Func<IDialogLogic<T>, T, PrevNextDialogLogicStage<T>> stageFactory)
        {
            return new PrevNextDialogLogic<T>(stageFactory);
        }

        public static PrevNextDialogLogicStage<T> CreateStage<T>(IDialogLogic<T> dialog, bool outerIsModal = false, bool canGoBack = true,
            int backSteps = 1, bool isLastStep = false, bool hideNavButtons = false, bool advanceDisabled = false)
        {
            return new PrevNextDialogLogicStage<T>(dialog, outerIsModal, canGoBack, backSteps, isLastStep, hideNavButtons, advanceDisabled);
        }
    }

    /// <summary>
    /// (375's controller configuration item builds its wizard with it): a page made a stage by itself,
    /// close = the page ends the wizard (its last step).
    /// </summary>
    public static class PrevNextDialogLogicStageExtensions
    {
        public static PrevNextDialogLogicStage<T> CreateStage<T>(this IDialogLogic<T> dialog, bool close = false)
        {
            return PrevNextDialogLogic.CreateStage(dialog, isLastStep: close);
        }
    }

    /// <summary>
    /// The wizard frame: the pages shown so far (the current one last), Next (BaseCommands.Next) asks the factory
    /// for the following page, GoBack returns to an earlier one. The wizard has its result when the factory has no
    /// further page, or when the last page has its result.
    /// </summary>
    public class PrevNextDialogLogic<T> : DialogLogicBase<T>, ILocallyCommandable
    {
        private readonly Func<IDialogLogic<T>, T, PrevNextDialogLogicStage<T>> m_StageFactory;
        private readonly List<PrevNextDialogLogicStage<T>> m_Stages = new List<PrevNextDialogLogicStage<T>>();

        public PrevNextDialogLogic(Func<IDialogLogic<T>, T, PrevNextDialogLogicStage<T>> stageFactory)
        {
            m_StageFactory = stageFactory ?? throw new ArgumentNullException(nameof(stageFactory));
            var first = m_StageFactory(null, default(T));
            if (first == null)
                throw new InvalidOperationException("The wizard has no first page");
            Enter(first);
            CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Next, x => Next(), x => CanNext));
        }

        public PrevNextDialogLogicStage<T> CurrentStage => m_Stages[m_Stages.Count - 1];

        public IDialogLogic<T> Current => CurrentStage.Dialog;

        public bool CanNext => !HasResult && !CurrentStage.IsLastStep && !CurrentStage.AdvanceDisabled && Current.HasResult;

        public bool CanGoBack => !HasResult && m_Stages.Count > 1 && CurrentStage.CanGoBack;

        /// <summary>Leaves the current page for the one the factory gives; with none, the wizard is done.</summary>
        public void Next()
        {
            var current = Current;
            var next = m_StageFactory(current, current.Result);
            if (next == null)
            {
                Result = current.Result;
                HasResult = true;
                return;
            }
            current.HasResultChanged -= OnCurrentHasResultChanged;
            Enter(next);
        }

        /// <summary>Returns to the page BackSteps before the current one (never past the first).</summary>
        public void GoBack()
        {
            if (!CanGoBack)
                return;
            Current.HasResultChanged -= OnCurrentHasResultChanged;
            var steps = Math.Min(CurrentStage.BackSteps, m_Stages.Count - 1);
            m_Stages.RemoveRange(m_Stages.Count - steps, steps);
            Current.HasResultChanged += OnCurrentHasResultChanged;
            RaisePropertyChanged(nameof(CurrentStage));
            OnCurrentHasResultChanged(Current.HasResult);
        }

        private void Enter(PrevNextDialogLogicStage<T> stage)
        {
            m_Stages.Add(stage);
            stage.Dialog.HasResultChanged += OnCurrentHasResultChanged;
            RaisePropertyChanged(nameof(CurrentStage));
            OnCurrentHasResultChanged(stage.Dialog.HasResult);
        }

        private void OnCurrentHasResultChanged(bool hasResult)
        {
            if (CurrentStage.IsLastStep)
            {
                Result = Current.Result;
                HasResult = hasResult;
            }
        }

        protected override void OnDisposed()
        {
            foreach (var stage in m_Stages)
                (stage.Dialog as IDisposable)?.Dispose();
            base.OnDisposed();
        }
    }
}
