/*
 * Builds the rows of an alarm tree over controller runtime data: a controller node, path nodes and
 * alarm point nodes, each exposing the IAlarmsViewItemView columns. Only the point view carries
 * values; the controller and path views return null for every column. The point view looks up
 * runtime info for the alarm variable's State, Priority and four timestamp members once, in its
 * constructor. It then subscribes to the alarm variable's own value model and, on each change,
 * re-reads all six members into change-notifying properties. AlarmStateWrapper turns the raw state
 * number into a shared instance with a translated label, and two wrappers are equal when their
 * numbers are equal.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Views.ControllerState;
using System;
using System.Linq;
using AlarmModelState = RALROVO.JalmeDor.RT2Com.Shared.SscpAlarmStateType;

namespace RALROVO.SharkPLC.IDE.Views.Alarms
{
    // inside the namespace: the namespace RALROVO.SharkPLC.IDE.Views.CodeModel would hide a file-level alias
    using CodeModel = RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    /// <summary>
    /// Pairs a runtime alarm state number with a translated label. Equality and hash use only the
    /// number, so an ad hoc Unknown instance equals any other wrapper with the same number.
    /// </summary>
    public class AlarmStateWrapper
    {
        public static readonly AlarmStateWrapper Normal = new AlarmStateWrapper(
              (int)AlarmModelState.Normal
            , GT._("Normal"));

        public static readonly AlarmStateWrapper Active = new AlarmStateWrapper(
              (int)AlarmModelState.Active
            , GT._("Active"));

        public static readonly AlarmStateWrapper ActiveAcked = new AlarmStateWrapper(
              (int)AlarmModelState.ActiveAcked
            , GT._("Acked"));

        public static readonly AlarmStateWrapper AckedMemory = new AlarmStateWrapper(
              (int)AlarmModelState.AckedMemory
            , GT._("Unreset"));

        public static readonly AlarmStateWrapper Memory = new AlarmStateWrapper(
              (int)AlarmModelState.Memory
            , GT._("Memory"));

        /// <summary>
        /// The order of this array sets the order of KnownStateNames.
        /// </summary>
        public static readonly AlarmStateWrapper[] KnownStates = new AlarmStateWrapper[]
        {
            Normal,
            Active,
            ActiveAcked,
            AckedMemory,
            Memory
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below KnownStates; placed
        /// above it, Select would run on a null array.
        /// </summary>
        public static readonly string[] KnownStateNames = KnownStates.Select(s => s.Name).ToArray();

        private int m_Value;

        private string m_Name;

        /// <summary>
        /// Private, so instances come only from the static fields or from Create.
        /// </summary>
        private AlarmStateWrapper(int value, string name)
        {
            m_Value = value;
            m_Name = name;
        }

        public int Value
        {
            get
            {
                return m_Value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Returns the shared instance for a known state number. Any other number gets a fresh
        /// instance labelled with the number; for example, id 7 gives Value 7 and the label
        /// "Unknown (7)".
        /// </summary>
        public static AlarmStateWrapper Create(int id)
        {
            switch (id)
            {
                case ((int)AlarmModelState.Normal):
                    return Normal;
                case ((int)AlarmModelState.Active):
                    return Active;
                case ((int)AlarmModelState.ActiveAcked):
                    return ActiveAcked;
                case ((int)AlarmModelState.AckedMemory):
                    return AckedMemory;
                case ((int)AlarmModelState.Memory):
                    return Memory;
                default:
                    return new AlarmStateWrapper(id, SH.Format(GT._("Unknown ({0})"),id));
            }
        }

        public override int GetHashCode()
        {
            return m_Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Only Value is compared and the name plays no part. A null obj fails the type test,
            // so the result is false.
            return (obj is AlarmStateWrapper) && ((AlarmStateWrapper)obj).Value == Value;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Root node for one controller. Its name follows the controller's Name, its description is
    /// fixed, and every alarm column is null.
    /// </summary>
    public class AlarmsInfoView : StatusInfoViewBase<AlarmsModel>, IAlarmsViewItemView, IDisposable
    {
        private IDisposable m_ControllerSubscription;

        int? IAlarmsViewItemView.Priority
        {
            get
            {
                return null;
            }
        }

        AlarmStateWrapper IAlarmsViewItemView.State
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.RaiseTime
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.CancelTime
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.AckedTime
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.ResetTime
        {
            get
            {
                return null;
            }
        }

        public AlarmsInfoView(AlarmsModel model) : base(model)
        {
            if (model.Controller != null)
            {
                Name = model.Controller.GetName();

                // Keeps the name in step with renames of the controller. The returned handle is
                // stored so Dispose can detach the handler. When Controller is null, no name is
                // set and nothing is subscribed.
                m_ControllerSubscription = model.Controller.AddPropertyChangedHandler((controller) =>
                {
                    Name = controller.GetName();
                }, nameof(Item.Name));
            }

            Description = GT._("Runtime");
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through IDisposable. Nulling the field
        /// makes a second call do nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_ControllerSubscription != null)
            {
                m_ControllerSubscription.Dispose();
                m_ControllerSubscription = null;
            }
        }
    }

    /// <summary>
    /// Leaf node for one alarm variable. Each of its six public properties raises a change
    /// notification through DoPropertyChange and backs the matching interface member.
    /// </summary>
    public class AlarmPointInfoView : StatusInfoViewBase<AlarmPointModel>, IAlarmsViewItemView, IDisposable
    {
        private int m_Priority;

        private AlarmStateWrapper m_State;

        private DateTime? m_RaiseTime;

        private DateTime? m_CancelTime;

        private DateTime? m_AckedTime;

        private DateTime? m_ResetTime;

        public int Priority
        {
            get
            {
                return m_Priority;
            }
            set
            {
                DoPropertyChange(ref m_Priority, nameof(Priority), value);
            }
        }

        public DateTime? RaiseTime
        {
            get
            {
                return m_RaiseTime;
            }
            set
            {
                DoPropertyChange(ref m_RaiseTime, nameof(RaiseTime), value);
            }
        }

        public DateTime? CancelTime
        {
            get
            {
                return m_CancelTime;
            }
            set
            {
                DoPropertyChange(ref m_CancelTime, nameof(CancelTime), value);
            }
        }

        public DateTime? AckedTime
        {
            get
            {
                return m_AckedTime;
            }
            set
            {
                DoPropertyChange(ref m_AckedTime, nameof(AckedTime), value);
            }
        }

        public DateTime? ResetTime
        {
            get
            {
                return m_ResetTime;
            }
            set
            {
                DoPropertyChange(ref m_ResetTime, nameof(ResetTime), value);
            }
        }

        public AlarmStateWrapper State
        {
            get
            {
                return m_State;
            }
            set
            {
                DoPropertyChange(ref m_State, nameof(State), value);
            }
        }

        /// <summary>
        /// Priority widens to int?, so on this node kind it is never null, unlike on the controller
        /// and path nodes.
        /// </summary>
        int? IAlarmsViewItemView.Priority
        {
            get
            {
                return Priority;
            }
        }

        AlarmStateWrapper IAlarmsViewItemView.State
        {
            get
            {
                return State;
            }
        }

        DateTime? IAlarmsViewItemView.RaiseTime
        {
            get
            {
                return RaiseTime;
            }
        }

        DateTime? IAlarmsViewItemView.CancelTime
        {
            get
            {
                return CancelTime;
            }
        }

        DateTime? IAlarmsViewItemView.AckedTime
        {
            get
            {
                return AckedTime;
            }
        }

        DateTime? IAlarmsViewItemView.ResetTime
        {
            get
            {
                return ResetTime;
            }
        }

        private IDisposable m_ValueModelSubscription;

        private CodeModel.VariableRuntimeInfo m_ValueModel;

        /// <summary>
        /// Holds the last raw state read; -1 means none has been read yet, so the first successful
        /// read always assigns State.
        /// </summary>
        private int m_LastAlarmState;

        public AlarmPointInfoView(AlarmPointModel alarmPointModel) : base(alarmPointModel)
        {
            m_LastAlarmState = -1;

            // FieldName is used when it is not null; otherwise the variable's full identifier is
            // used.
            Name = alarmPointModel.VariableModel.FieldName ?? alarmPointModel.VariableModel.GetFullNameIdent().Value;

            // Description of alarm source variable
            string srcVarDesc = alarmPointModel.AlarmDefinition.VariableWithFieldPathRef != null
                ? RALROVO.SharkPLC.IDE.Definitions.CommonMetadataProperties.DescriptionProperty.Get(alarmPointModel.AlarmDefinition.VariableWithFieldPathRef.Element)
                : null;
            // A null or empty source description leaves Description as the base class set it.
            if (!string.IsNullOrEmpty(srcVarDesc))
            {
                Description = srcVarDesc;
            }

            // Runtime lookups need a resolved reference. Otherwise all six member models and the
            // subscription stay null, and every column keeps its default.
            if (alarmPointModel.AlarmDefinition.VariableWithFieldPathRef != null && 
                alarmPointModel.AlarmDefinition.VariableWithFieldPathRef.IsResolved)
            {
                var srcVarName = alarmPointModel.AlarmDefinition.VarModel.Element.VariableParentOrSelf.FullNameIdentifier;

                // Each member is looked up as a field path under the alarm variable. This gives
                // separate runtime info objects that are read on each update but not subscribed
                // to.
                m_AlarmState = GetCreateInnerVariableValueModel(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef, ".State");
                m_AlarmPriority = GetCreateInnerVariableValueModel(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef, ".Priority");
                m_AlarmRaiseTime = GetCreateInnerVariableValueModel(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef, ".RaiseTime");
                m_AlarmCancelTime = GetCreateInnerVariableValueModel(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef, ".CancelTime");
                m_AlarmAckedTime = GetCreateInnerVariableValueModel(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef, ".AckedTime");
                m_AlarmResetTime = GetCreateInnerVariableValueModel(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef, ".ResetTime");

                // Only the alarm variable's own value model is subscribed; each of its changes
                // triggers a re-read of all six members.
                m_ValueModel = RuntimeInfoManager.Current.Get(alarmPointModel.ParentController, alarmPointModel.AlarmDefinition.VariableWithFieldPathRef.Element);
                if (m_ValueModel != null)
                {
                    m_ValueModelSubscription = m_ValueModel.AddPropertyChangedHandler(OnValueModelPropertyChanged, "");

                    // Called once directly so the row shows current values without waiting for the
                    // first change event.
                    OnValueModelPropertyChanged(m_ValueModel, "");
                }
            }
        }

        CodeModel.VariableRuntimeInfo m_AlarmState;
        CodeModel.VariableRuntimeInfo m_AlarmPriority;
        CodeModel.VariableRuntimeInfo m_AlarmRaiseTime;
        CodeModel.VariableRuntimeInfo m_AlarmCancelTime;
        CodeModel.VariableRuntimeInfo m_AlarmAckedTime;
        CodeModel.VariableRuntimeInfo m_AlarmResetTime;

        /// <summary>
        /// Ignores source and propertyName and re-reads every member on each call. The blocks are
        /// independent, so a member that cannot be read leaves only its own column unchanged.
        /// </summary>
        private void OnValueModelPropertyChanged(CodeModel.VariableRuntimeInfo source, string propertyName)
        {
            {
                int state;
                if (TryGetValue(m_AlarmState, out state))
                {
                    // State is replaced only when the number differs from the last one read, so
                    // repeated updates with the same state raise no new State change.
                    if (state != m_LastAlarmState || m_LastAlarmState == -1)
                    {
                        State = AlarmStateWrapper.Create(state);
                    }

                    m_LastAlarmState = state;
                }
            }

            {
                byte priority;
                // Priority is read as a byte. If Data holds another type, TryGetValue fails and
                // Priority keeps its previous value.
                if (TryGetValue(m_AlarmPriority, out priority))
                {
                    Priority = priority;
                }

            }

            try
            {
                long raiseTime;
                // The raw long is taken as DateTime ticks in UTC, and zero or a failed read clears
                // the column. A tick count outside DateTime's range throws in the constructor; the
                // catch below swallows it and the previous value stays.
                if (TryGetValue(m_AlarmRaiseTime, out raiseTime) && raiseTime != 0)
                {
                    RaiseTime = new DateTime(raiseTime, DateTimeKind.Utc);
                }
                else
                {
                    RaiseTime = null;
                }
            }
            catch
            {
                // Zero section
            }

            // Same rule as RaiseTime: zero or an unreadable member clears the column, and
            // out-of-range ticks keep the old value.
            try
            {
                long cancelTime;
                if (TryGetValue(m_AlarmCancelTime, out cancelTime) && cancelTime != 0)
                {
                    CancelTime = new DateTime(cancelTime, DateTimeKind.Utc);
                }
                else
                {
                    CancelTime = null;
                }
            }
            catch
            {
                // Zero section
            }

            

            // Same rule as RaiseTime, applied to the acknowledge time.
            try
            {
                long ackedTime;
                if (TryGetValue(m_AlarmAckedTime, out ackedTime) && ackedTime != 0)
                {
                    AckedTime = new DateTime(ackedTime, DateTimeKind.Utc);
                }
                else
                {
                    AckedTime = null;
                }
            }
            catch
            {
                // Zero section
            }

            // Same rule as RaiseTime, applied to the reset time.
            try
            {
                long resetTime;
                if (TryGetValue(m_AlarmResetTime, out resetTime) && resetTime != 0)
                {
                    ResetTime = new DateTime(resetTime, DateTimeKind.Utc);
                }
                else
                {
                    ResetTime = null;
                }
            }
            catch
            {
                // Zero section
            }

        }

        /// <summary>
        /// Returns true with the cast value when Data is a T, and true with default(T) when Data is
        /// null. It returns false for a null model, a null Value, or Data of another type. A null
        /// Data therefore reads as 0, which clears a timestamp column.
        /// </summary>
        private bool TryGetValue<T>(CodeModel.VariableRuntimeInfo valueModel, out T value)
        {
            if (valueModel != null && valueModel.Value != null)
            {
                if (valueModel.Value.Data is T)
                {
                    value = (T)valueModel.Value.Data;
                    return true;
                }
                else if (valueModel.Value.Data == null)
                {
                    value = default(T);
                    return true;
                }
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Builds a reference to the named member path under the alarm variable and fetches runtime
        /// info for it. A null result is treated by TryGetValue as unreadable.
        /// </summary>
        private static CodeModel.VariableRuntimeInfo GetCreateInnerVariableValueModel(Item parentController, CodeModel.VariableModelReference alarmVariableRef, string variableFieldPath)
        {
            var fieldPathRef = CodeModel.VariableModelReference.Create(alarmVariableRef, variableFieldPath);
            return RuntimeInfoManager.Current.Get(parentController, fieldPathRef.Element);
        }

        /// <summary>
        /// Detaches only the alarm variable's handler; the per-member runtime info objects hold no
        /// subscription.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_ValueModelSubscription != null)
            {
                m_ValueModelSubscription.Dispose();
                m_ValueModelSubscription = null;
            }
        }
    }

    /// <summary>
    /// Intermediate tree node named after the variable field, or after its full identifier when
    /// FieldName is null. Every alarm column is null and Dispose does nothing.
    /// </summary>
    public class AlarmPathInfoView : StatusInfoViewBase<AlarmPathModel>, IAlarmsViewItemView, IDisposable
    {
        public AlarmPathInfoView(AlarmPathModel model) : base(model)
        {
            Name = model.VariableModel.FieldName ?? model.VariableModel.GetFullNameIdent().Value;
        }

        int? IAlarmsViewItemView.Priority
        {
            get
            {
                return null;
            }
        }

        AlarmStateWrapper IAlarmsViewItemView.State
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.RaiseTime
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.CancelTime
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.AckedTime
        {
            get
            {
                return null;
            }
        }

        DateTime? IAlarmsViewItemView.ResetTime
        {
            get
            {
                return null;
            }
        }

        void IDisposable.Dispose()
        {
        }
    }
}
