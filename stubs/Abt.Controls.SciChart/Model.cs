// Stand-in for SciChart (Abt.Controls.SciChart, not served): ranges, data series, viewport managers and
// the theme registry, as the SharkPLC IDE's history engine (330) calls them. Written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Abt.Controls.SciChart
{
    /// <summary>A range of an axis (min and max boxed).</summary>
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
    }

    /// <summary>A time range.</summary>
    public class DateRange : IRange
    {
        public DateRange() { }
        public DateRange(DateTime min, DateTime max) { Min = min; Max = max; }
        public DateTime Min { get; set; }
        public DateTime Max { get; set; }
        IComparable IRange.Min { get => Min; set => Min = (DateTime)value; }
        IComparable IRange.Max { get => Max; set => Max = (DateTime)value; }
    }

    /// <summary>Decides the visible ranges of a surface; ZoomExtentsX asks the surface bound to it.</summary>
    public abstract class ViewportManagerBase
    {
        public event EventHandler ZoomExtentsXRequested;
        public void ZoomExtentsX() => ZoomExtentsXRequested?.Invoke(this, EventArgs.Empty);
    }

    public class DefaultViewportManager : ViewportManagerBase { }

    /// <summary>Named theme dictionaries a surface's theme can be chosen from.</summary>
    public static class ThemeManager
    {
        static readonly Dictionary<string, ResourceDictionary> m_Themes = new Dictionary<string, ResourceDictionary>();
        public static void AddTheme(string name, ResourceDictionary theme) { lock (m_Themes) m_Themes[name] = theme; }
        public static ResourceDictionary GetTheme(string name) { lock (m_Themes) return m_Themes.TryGetValue(name, out var t) ? t : null; }
    }
}

namespace Abt.Controls.SciChart.Model.DataSeries
{
    /// <summary>A series of points with its X values kept in order of insertion.</summary>
    public interface IDataSeries
    {
        bool AcceptsUnsortedData { get; set; }
        IComparable XMin { get; }
        IComparable XMax { get; }
        int Count { get; }
        IList XValues { get; }
        IList YValues { get; }
        void Clear();
    }

    /// <summary>X/Y points. XMin/XMax of an empty series are the default of TX.</summary>
    public class XyDataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        readonly List<TX> m_X = new List<TX>();
        readonly List<TY> m_Y = new List<TY>();

        public bool AcceptsUnsortedData { get; set; }
        public int Count => m_X.Count;
        public IList XValues => m_X;
        public IList YValues => m_Y;
        public IComparable XMin { get { TX min = default(TX); for (int i = 0; i < m_X.Count; i++) if (i == 0 || m_X[i].CompareTo(min) < 0) min = m_X[i]; return min; } }
        public IComparable XMax { get { TX max = default(TX); for (int i = 0; i < m_X.Count; i++) if (i == 0 || m_X[i].CompareTo(max) > 0) max = m_X[i]; return max; } }

        public void Append(TX x, TY y)
        {
            if (!AcceptsUnsortedData && m_X.Count > 0 && x.CompareTo(m_X[m_X.Count - 1]) < 0)
                throw new InvalidOperationException("Data appended out of order: set AcceptsUnsortedData");
            m_X.Add(x); m_Y.Add(y);
        }

        public void Insert(int index, TX x, TY y) { m_X.Insert(index, x); m_Y.Insert(index, y); }

        public void Clear() { m_X.Clear(); m_Y.Clear(); }
    }
}
