// The week-program (TPG) schedule blocks and their add strategy, which no part declares: written from
// their callers (TPGAddScheduleItemCanvasOverlay, TPGStateDescriptionDescriptionMultiValueConverter here; 282's
// TpgDialog and TpgEditor).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// One block of a week program: minutes from the week's start, [From, To), and the value it holds.
    /// </summary>
    public class TPGScheduleItem : INotifyPropertyChanged
    {
        private int m_From;
        private int m_To;
        private object m_Value;

        public TPGScheduleItem(int from, int to, object value)
        {
            m_From = from;
            m_To = to;
            m_Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int From
        {
            get { return m_From; }
            set { m_From = value; OnPropertyChanged(nameof(From)); }
        }

        public int To
        {
            get { return m_To; }
            set { m_To = value; OnPropertyChanged(nameof(To)); }
        }

        public object Value
        {
            get { return m_Value; }
            set { m_Value = value; OnPropertyChanged(nameof(Value)); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// How a block drawn on the schedule (or set up by the editor) goes into the list of blocks.
    /// </summary>
    public interface IAddTPGScheduleItemStrategy
    {
        ObservableCollection<TPGScheduleItem> Items { get; }

        void AddItem(TPGScheduleItem item);
    }

    /// <summary>
    /// The new block takes over its range: blocks it covers go, blocks it overlaps are cut, a block it falls inside
    /// is split in two (the editor first adds a whole-week block, then each segment over it).
    /// </summary>
    public class DefaultAddTPGScheduleItemStrategy : IAddTPGScheduleItemStrategy
    {
        private readonly ObservableCollection<TPGScheduleItem> m_Items = new ObservableCollection<TPGScheduleItem>();

        public DefaultAddTPGScheduleItemStrategy()
        {
            m_Items.CollectionChanged += Items_CollectionChanged;
        }

        public event Action ItemAdded;

        public event Action ItemPropertyChanged;

        public ObservableCollection<TPGScheduleItem> Items => m_Items;

        public void AddItem(TPGScheduleItem item)
        {
            if (item.To <= item.From)
                return;

            foreach (TPGScheduleItem other in m_Items.Where(i => i.From < item.To && item.From < i.To).ToArray())
            {
                if (other.From < item.From && item.To < other.To)
                {
                    m_Items.Add(new TPGScheduleItem(item.To, other.To, other.Value));
                    other.To = item.From;
                }
                else if (other.From < item.From)
                    other.To = item.From;
                else if (item.To < other.To)
                    other.From = item.To;
                else
                    m_Items.Remove(other);
            }

            m_Items.Add(item);
            ItemAdded?.Invoke();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TPGScheduleItem i in e.OldItems)
                    i.PropertyChanged -= Item_PropertyChanged;
            if (e.NewItems != null)
                foreach (TPGScheduleItem i in e.NewItems)
                    i.PropertyChanged += Item_PropertyChanged;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke();
        }
    }

    /// <summary>
    /// A state of a week program's value: its text and colour.
    /// </summary>
    public abstract class TPGStateDescriptionItem : INotifyPropertyChanged
    {
        private string m_Description;
        private Color m_Color;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; OnPropertyChanged(nameof(Description)); }
        }

        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; OnPropertyChanged(nameof(Color)); }
        }

        public abstract object GetValue();

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class TPGStateDescriptionItem<T> : TPGStateDescriptionItem
    {
        private T m_Value;

        public T Value
        {
            get { return m_Value; }
            set { m_Value = value; OnPropertyChanged(nameof(Value)); }
        }

        public override object GetValue() => m_Value;

        public TPGStateDescriptionItem<T> Copy()
        {
            return new TPGStateDescriptionItem<T> { Value = Value, Description = Description, Color = Color };
        }
    }
}
