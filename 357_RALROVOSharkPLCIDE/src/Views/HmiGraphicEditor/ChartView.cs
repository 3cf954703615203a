/*
 * Exposes a wrapped Chart's settings as view properties that read and write straight through to
 * the chart.
 */
using System.Collections.Generic;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  public class ChartView : HmiElementView<Chart>
  {
    public string Legend
    {
      get { return WrappedItem.Legend; }
      set { WrappedItem.Legend = value; }
    }

    public List<ChartSeries> SeriesCollection
    {
      get { return WrappedItem.SeriesCollection; }
      set { WrappedItem.SeriesCollection = value; }
    }

    public List<ChartAxis> AxisCollection
    {
      get { return WrappedItem.AxisCollection; }
      set { WrappedItem.AxisCollection = value; }
    }

    /// <summary>
    /// Only SampleRate and Duration raise change notifications; setting Legend, Type or either
    /// collection updates the chart without notifying bindings.
    /// </summary>
    public int SampleRate
    {
      get { return WrappedItem.SampleRate; }
      set
      {
        WrappedItem.SampleRate = value;
        RaisePropertyChanged("SampleRate");
      }
    }

    public int Duration
    {
      get { return WrappedItem.Duration; }
      set
      {
        WrappedItem.Duration = value;
        RaisePropertyChanged("Duration");
      }
    }

    public string Type
    {
      get { return WrappedItem.Type; }
      set { WrappedItem.Type = value; }
    }

    /// <summary>
    /// The chart goes to the base view, through whose WrappedItem every property above reads and
    /// writes.
    /// </summary>
    public ChartView(Chart chart) : base(chart) { }
  }
}
