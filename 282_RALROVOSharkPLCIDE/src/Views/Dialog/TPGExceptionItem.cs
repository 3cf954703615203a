using System.ComponentModel;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// (written from its caller, the TPG dialog): a row that reports its own input error; the
    /// dialog validates again on any change of a row but this one.
    /// </summary>
    public interface IInputControlValidator
    {
        string ErrorMessage { get; set; }
    }

    /// <summary>
    /// (written from its caller, the TPG dialog): an exception row, the period [From, To) edited as
    /// a date and a time of day at each end, with the value the program takes over it. From and To are the
    /// bounds packed as the exception definitions hold them (<see cref="TPG"/>).
    /// </summary>
    public class TPGExceptionItem<T> : INotifyPropertyChanged, IInputControlValidator
    {
        private T m_Value;
        private DateValue m_DateFrom;
        private TimeValue m_TimeFrom;
        private DateValue m_DateTo;
        private TimeValue m_TimeTo;
        private string m_ErrorMessage;

        public TPGExceptionItem() { }

        public TPGExceptionItem(T value)
        {
            m_Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value { get => m_Value; set => Set(ref m_Value, value, nameof(Value)); }

        public DateValue DateFrom { get => m_DateFrom; set => Set(ref m_DateFrom, value, nameof(DateFrom)); }

        public TimeValue TimeFrom { get => m_TimeFrom; set => Set(ref m_TimeFrom, value, nameof(TimeFrom)); }

        public DateValue DateTo { get => m_DateTo; set => Set(ref m_DateTo, value, nameof(DateTo)); }

        public TimeValue TimeTo { get => m_TimeTo; set => Set(ref m_TimeTo, value, nameof(TimeTo)); }

        public uint From => TPG.DateTimeValueToExceptionUInt(DateFrom, TimeFrom);

        public uint To => TPG.DateTimeValueToExceptionUInt(DateTo, TimeTo);

        public string ErrorMessage { get => m_ErrorMessage; set => Set(ref m_ErrorMessage, value, nameof(ErrorMessage)); }

        public TPGExceptionItem<T> Copy()
        {
            return new TPGExceptionItem<T>(Value) { DateFrom = DateFrom, TimeFrom = TimeFrom, DateTo = DateTo, TimeTo = TimeTo };
        }

        private void Set<TField>(ref TField field, TField value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
