/*
 * Turns one variable probe's logged values into a chart series. The constructor calls Initialize
 * to pick a typed XyDataSeries from the variable's elementary type, then subscribes to the history
 * document's timeline. Each timestamp added there is looked up for this probe, cast to the series
 * value type in AppendValue, and placed in time order by AppendOrInsert. Each new stamp also moves
 * the chart's visible range: the first sets a 60-second window, and later ones scroll it when a
 * point nears the right edge. If the variable type no longer matches the series, Initialize
 * rebuilds the series before the value is added.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Imaging;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel
{
    public class HistoryLogSeries : SeriesModel
    {
        /// <summary>
        /// Static icons returned by KindImage, one per variable kind and shared by every series.
        /// </summary>
        private static BitmapSource m_GlobalImage;
        private static BitmapSource m_InImage;
        private static BitmapSource m_InOutImage;
        private static BitmapSource m_LocalImage;
        private static BitmapSource m_OutImage;
        /// <summary>
        /// True only after Initialize sees a BOOL variable.
        /// </summary>
        private bool m_IsBool;
        /// <summary>
        /// Handle returned by AddCollectionChangedHandler in the constructor.
        /// </summary>
        private IDisposable m_LogTimelineSubscription;


        public VariableProbe Probe { get; private set; }
        public bool IsBool { get => m_IsBool; set => DoPropertyChange(ref m_IsBool, nameof(IsBool), value); }
        public string Module => Probe?.ModuleName;
        /// <summary>
        /// Null when there is no probe.
        /// </summary>
        public string TargetPlc => Probe?.TargetPlcRef.GetName();
        /// <summary>
        /// Null without a probe or a resolved variable; otherwise the parent's full path, or the
        /// version-free namespace for a variable without a parent.
        /// </summary>
        public string Namespace
        {
            get
            {
                if (this.Probe == null)
                    return null;
                var variable = this.Probe.VariableRef.Element;
                if (variable == null)
                    return null;
                if (variable.Parent != null)
                    return variable.Parent.FullPath;
                return variable.GetNamespaceNoVersion();
            }
        }
        public string Path => this.Probe?.VariableRef.GetFullPath();
        /// <summary>
        /// Null without a probe, "-" when the probe's variable is unresolved, otherwise the plain
        /// full type name.
        /// </summary>
        public string Type => this.Probe == null ? null : (this.Probe.Variable == null ? "-" : this.Probe.Variable.Type.GetFullNamePlain());


        /// <summary>
        /// Empty unless the probe's variable wraps a Variable, in which case it is the name of its
        /// VarKind.
        /// </summary>
        public string KindString
        {
            get
            {
                if (Probe != null && Probe.Variable != null && Probe.Variable.Variable is Variable variable)
                    return variable.VarKind.ToString();

                return string.Empty;
            }
        }

        /// <summary>
        /// Maps the variable kind to one of the static icons; any other kind, or a missing
        /// variable, gives null.
        /// </summary>
        public BitmapSource KindImage
        {
            get
            {
                if (this.Probe != null && this.Probe.Variable != null && this.Probe.Variable.Variable is Variable variable)
                {
                    switch (variable.VarKind)
                    {
                        case Variable.Kind.Input:
                            return m_InImage;
                        case Variable.Kind.Output:
                            return m_OutImage;
                        case Variable.Kind.InOut:
                            return m_InOutImage;
                        case Variable.Kind.Local:
                            return m_LocalImage;
                        case Variable.Kind.Global:
                            return m_GlobalImage;
                    }

                }
                return null;
            }
        }
        public HistoryLogDocument HistoryLogDocument { get; private set; }

        /// <summary>
        /// Initialize runs before the subscription, so the data series exists by the time the first
        /// timeline event is handled.
        /// </summary>
        public HistoryLogSeries(HistoryLogDocument historyLogDocument, VariableProbe probe, ChartModel chart)
        {
            this.HistoryLogDocument = historyLogDocument;
            this.Probe = probe;
            this.Chart = chart;
            Initialize();
            this.m_LogTimelineSubscription = this.HistoryLogDocument.Timeline.AddCollectionChangedHandler(this.OnLogTimelineCollectionChanged);
        }

        /// <summary>
        /// Only Add events are handled; removals and resets leave the series and the visible range
        /// untouched.
        /// </summary>
        private void OnLogTimelineCollectionChanged(INotifyCollectionChanged changed, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
            {
                foreach (HistoryLogTimestamp stamp in args.NewItems)
                {
                    var item = stamp.Timestamp;
                    // A null result means this probe has no value at that stamp; no point is
                    // added, but the visible range below is still updated.
                    var value = HistoryLogDocument.GetValueOrNull(item, Probe);
                    if (value != null)
                    {
                        this.AppendValue(item, value);
                    }

                    // The first stamp opens a 60-second window, from 58 s before the stamp to 2 s
                    // after, and clears the flag so this happens once.
                    if (this.Chart.InitVisibleRange)
                    {
                        this.Chart.VisibleRange = new DateRange(item.AddSeconds(-58d), item.AddSeconds(2d));
                        this.Chart.InitVisibleRange = false;
                    }

                    // The border is 2% of the visible width in ticks, with a floor of 300000 ticks
                    // (30 ms). For a 60 s window (600,000,000 ticks), the border is 12,000,000
                    // ticks, which is 1.2 s.
                    var timeRange = this.Chart.VisibleRange.Max - this.Chart.VisibleRange.Min;
                    var timeBorder = timeRange.Ticks * 2 / 100;
                    timeBorder = timeBorder > 300000  ? timeBorder : 300000;
                    // Scrolls only when the chart allows it and the stamp plus half a border (0.6
                    // s in the example) passes the right edge.
                    if (this.Chart.UpdateVisibleRange && this.Chart.VisibleRange.Max < item.AddTicks(timeBorder / 2))
                    {
                        // The window keeps its width and moves so its right edge sits one full
                        // border after the stamp, for example stamp + 1.2 s.
                        this.Chart.VisibleRange = new DateRange(item.AddTicks(-timeRange.Ticks + timeBorder), item.AddTicks(timeBorder));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the series value type from the variable's elementary kind. BOOL and 8-, 16- and
        /// 32-bit signed kinds use int; UDINT, DWORD and LINT use long; ULINT and LWORD use double;
        /// REAL uses float; LREAL uses double. Integer kinds set IsDigital, and BOOL also sets
        /// IsBool. A non-elementary or unlisted type logs an error and leaves DataSeries unchanged.
        /// </summary>
        private void Initialize()
        {
            Compiler.STLib.Type type = BackendHelpers.GetTypeBaseType(this.Probe?.Variable?.Type);

            if (type is ElementaryType elementaryType)
            {
                switch (elementaryType.Type)
                {
                    case ElementaryType.Kind.BOOL:
                        // BOOL values arrive as bytes and are plotted as int points.
                        this.DataSeries = new XyDataSeries<DateTime, int>();
                        IsDigital = true;
                        IsBool = true;
                        break;
                    case ElementaryType.Kind.UDINT:
                    case ElementaryType.Kind.DWORD:
                        // An unsigned 32-bit value can exceed int, so these kinds use long.
                        this.DataSeries = new XyDataSeries<DateTime, long>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.ULINT:
                    case ElementaryType.Kind.LWORD:
                        // An unsigned 64-bit value can exceed long, so these kinds are stored as
                        // double.
                        this.DataSeries = new XyDataSeries<DateTime, double>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.UINT:
                    case ElementaryType.Kind.WORD:
                        this.DataSeries = new XyDataSeries<DateTime, int>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.USINT:
                    case ElementaryType.Kind.BYTE:
                        this.DataSeries = new XyDataSeries<DateTime, int>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.SINT:
                        this.DataSeries = new XyDataSeries<DateTime, int>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.INT:
                        this.DataSeries = new XyDataSeries<DateTime, int>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.DINT:
                        this.DataSeries = new XyDataSeries<DateTime, int>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.LINT:
                        this.DataSeries = new XyDataSeries<DateTime, long>();
                        IsDigital = true;
                        break;
                    case ElementaryType.Kind.REAL:
                        this.DataSeries = new XyDataSeries<DateTime, float>();
                        break;
                    case ElementaryType.Kind.LREAL:
                        this.DataSeries = new XyDataSeries<DateTime, double>();
                        break;
                    default:
                        EmitError(SharkIdeInfTraceTags.RuntimeEngine, null, GT._("Unrecognized HistoryProbe variable type: {0}"), type?.FullNameIdentifier?.Value);
                        return;
                }
                // This line is reached only after a switch branch assigned a new series, so the
                // check always passes here.
                if (this.DataSeries != null)
                    this.DataSeries.AcceptsUnsortedData = true;
                return;
            }
            else
            {
                EmitError(SharkIdeInfTraceTags.RuntimeEngine, null, GT._("Unrecognized HistoryProbe variable type: {0}"), type?.FullNameIdentifier?.Value);
            }
        }

        /// <summary>
        /// Skips values with no data and series that never initialized. Otherwise it casts Data to
        /// the CLR type matching the kind and hands it to the typed helpers, which widen it to the
        /// series value type. For example, a UDINT read as uint goes into a long series.
        /// </summary>
        private void AppendValue(DateTime timeStamp, RALROVO.SharkPLC.ImageParser.Value value)
        {
            if (value.Data == null)
                return;

            if (DataSeries == null)
                return;

            // The type is resolved again for every value. If the variable's type changed since
            // Initialize, TValue below no longer matches the stored series, and the helpers
            // rebuild it.
            Compiler.STLib.Type type = BackendHelpers.GetTypeBaseType(Probe.Variable.Type);

            if (type is ElementaryType elementaryType)
            {
                switch (elementaryType.Type)
                {
                    case ElementaryType.Kind.BOOL:
                        // BOOL data is read as a byte, so the stored point is 0 or 1 as an int.
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<int>(timeStamp, (byte)value.Data), (int i) => InsertToDataSeries<int>(i, timeStamp, (byte)value.Data));
                        break;
                    case ElementaryType.Kind.UDINT:
                    case ElementaryType.Kind.DWORD:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<long>(timeStamp, (uint)value.Data), (int i) => InsertToDataSeries<long>(i, timeStamp, (uint)value.Data));
                        break;
                    case ElementaryType.Kind.ULINT:
                    case ElementaryType.Kind.LWORD:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<double>(timeStamp, (ulong)value.Data), (int i) => InsertToDataSeries<double>(i, timeStamp, (ulong)value.Data));
                        break;
                    case ElementaryType.Kind.UINT:
                    case ElementaryType.Kind.WORD:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<int>(timeStamp, (ushort)value.Data), (int i) => InsertToDataSeries<int>(i, timeStamp, (ushort)value.Data));
                        break;
                    case ElementaryType.Kind.USINT:
                    case ElementaryType.Kind.BYTE:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<int>(timeStamp, (byte)value.Data), (int i) => InsertToDataSeries<int>(i, timeStamp, (byte)value.Data));
                        break;
                    case ElementaryType.Kind.SINT:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<int>(timeStamp, (sbyte)value.Data), (int i) => InsertToDataSeries<int>(i, timeStamp, (sbyte)value.Data));
                        break;
                    case ElementaryType.Kind.INT:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<int>(timeStamp, (short)value.Data), (int i) => InsertToDataSeries<int>(i, timeStamp, (short)value.Data));
                        break;
                    case ElementaryType.Kind.DINT:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<int>(timeStamp, (int)value.Data), (int i) => InsertToDataSeries<int>(i, timeStamp, (int)value.Data));
                        break;
                    case ElementaryType.Kind.LINT:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<long>(timeStamp, (long)value.Data), (int i) => InsertToDataSeries<long>(i, timeStamp, (long)value.Data));
                        break;
                    case ElementaryType.Kind.REAL:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<float>(timeStamp, (float)value.Data), (int i) => InsertToDataSeries<float>(i, timeStamp, (float)value.Data));
                        break;
                    case ElementaryType.Kind.LREAL:
                        AppendOrInsert(timeStamp, () => AppendToDataSeries<double>(timeStamp, (double)value.Data), (int i) => InsertToDataSeries<double>(i, timeStamp, (double)value.Data));
                        break;
                    default:
                        EmitError(SharkIdeInfTraceTags.RuntimeEngine, null, GT._("Unrecognized HistoryProbe variable type: {0}"), elementaryType?.FullNameIdentifier?.Value);
                        return;
                }
                return;
            }

            EmitError(SharkIdeInfTraceTags.RuntimeEngine, null, GT._("Unrecognized HistoryProbe variable type: {0}"), type?.FullNameIdentifier?.Value);
        }

        /// <summary>
        /// On a type mismatch it logs, rebuilds through Initialize, and retries once. The new
        /// series starts empty, so earlier points are gone. If the types still differ, the value is
        /// dropped.
        /// </summary>
        private void AppendToDataSeries<TValue>(DateTime timeStamp, TValue value) where TValue : IComparable
        {
            var xyDataSeries = this.DataSeries as XyDataSeries<DateTime, TValue>;
            if (xyDataSeries == null)
            {
                EmitError(SharkIdeInfTraceTags.RuntimeEngine, null, GT._("VariableType of HistoryProbe '{0}' was changed"), this.Path);

                this.Initialize();
                xyDataSeries = this.DataSeries as XyDataSeries<DateTime, TValue>;
                if (xyDataSeries == null)
                    return;
            }
            xyDataSeries.Append(timeStamp, value);
        }

        /// <summary>
        /// Same mismatch handling as AppendToDataSeries, but after a rebuild the given index refers
        /// to the old series, so the value is appended to the new, empty series instead.
        /// </summary>
        private void InsertToDataSeries<TValue>(int index, DateTime timeStamp, TValue value) where TValue : IComparable
        {
            var xyDataSeries = this.DataSeries as XyDataSeries<DateTime, TValue>;
            if (xyDataSeries == null)
            {
                EmitError(SharkIdeInfTraceTags.RuntimeEngine, null, GT._("VariableType of HistoryProbe '{0}' was changed"), this.Path);

                this.Initialize();
                xyDataSeries = this.DataSeries as XyDataSeries<DateTime, TValue>;
                if (xyDataSeries != null)
                {
                    xyDataSeries.Append(timeStamp, value);
                }
                return;
            }

            xyDataSeries.Insert(index, timeStamp, value);
        }

        /// <summary>
        /// Appends when the stamp is after XMax; otherwise it binary-searches XValues for the first
        /// index whose X is at or after the stamp and inserts there. Stamps at or before XMin
        /// insert at 0. Example: X = [10, 20, 30], stamp 25; middle 1 compares 10 and 20 and moves
        /// low to 2; middle 2 sees 20 &lt; 25 &lt;= 30, so 25 goes in at index 2. A stamp equal to
        /// an existing X is placed before it.
        /// </summary>
        private void AppendOrInsert(DateTime timeStamp, Action appendAction, Action<int> insertAction)
        {
            if ((DateTime)DataSeries.XMax < timeStamp)
            {
                appendAction();
            }
            else
            {
                int insertion = 0;
                if ((DateTime)DataSeries.XMin < timeStamp)
                {
                    // The search starts at 1 because each probe also reads the element before
                    // middle.
                    int low = 1;
                    int high = DataSeries.Count - 1;
                    while (low <= high)
                    {
                        int middle = low + (high - low) / 2;
                        DateTime previous = (DateTime)DataSeries.XValues[middle - 1];
                        DateTime current = (DateTime)DataSeries.XValues[middle];
                        if (current == timeStamp || (previous < timeStamp && current >= timeStamp))
                        {
                            insertion = middle;
                            break;
                        }
                        if (current > timeStamp)
                        {
                            high = middle - 1;
                            continue;
                        }
                        low = middle + 1;
                    }
                }
                insertAction(insertion);
            }
        }

        /// <summary>
        /// The kinds Initialize gives a data series.
        /// </summary>
        private static ElementaryType.Kind[] m_SupportedElemetaryTypeKinds = new[]
        {
            ElementaryType.Kind.BOOL, ElementaryType.Kind.UDINT, ElementaryType.Kind.DWORD, ElementaryType.Kind.ULINT, ElementaryType.Kind.LWORD,
            ElementaryType.Kind.UINT, ElementaryType.Kind.WORD, ElementaryType.Kind.USINT, ElementaryType.Kind.BYTE, ElementaryType.Kind.SINT,
            ElementaryType.Kind.INT, ElementaryType.Kind.DINT, ElementaryType.Kind.LINT, ElementaryType.Kind.REAL, ElementaryType.Kind.LREAL
        };

        /// <summary>An error of the series on the results console, under the engine's tags.</summary>
        private static void EmitError(TraceTags tags, string source, string format, params object[] args)
        {
            // Every caller in this class passes null as source, which fills both Item and
            // Category.
            CommonTaskHelpers.EmitError(new CommonTraceEntryContent { Item = source, Category = source, Message = SH.Format(format, args) }, tags);
        }

        /// <summary>
        /// True only for elementary types whose kind is in the list, the same 15 kinds Initialize
        /// handles, so a type can be checked without building a series.
        /// </summary>
        public static bool IsSupportedType(Compiler.STLib.Type type)
        {
            if (!(type is ElementaryType elementaryType))
                return false;

            return m_SupportedElemetaryTypeKinds.Any(k => k == elementaryType.Type);
        }
    }
}
