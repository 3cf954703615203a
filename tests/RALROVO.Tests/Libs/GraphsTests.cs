/*
 * Exercises the time graph and bar graph implementations without a window. A helper builds a
 * 300×200 time graph with one line whose values lie one second apart, then recounts the axes and
 * fits the y axis. The tests check the fitted y range, the legend hit test at the exact edge of a
 * row, and the per-style bar colours.
 */
using System;
using System.Drawing;
using RALROVO.Graphs.Implementation.Bar;
using RALROVO.Graphs.Implementation.TimeGraph;
using Xunit;

namespace RALROVO.Tests.Libs
{
    public class GraphsTests
    {
        // The touchscreen's graph gadget (211) recounts the axes and then fits the y axis to the data.
        static TimeGraphImplementation Graph(params double[] ys)
        {
            var graph = new TimeGraphImplementation();
            graph.Resize(300, 200);
            var line = graph.LinesBuffer.AddLine();
            var t = new DateTime(2026, 1, 1);
            for (int i = 0; i < ys.Length; i++)
                line.DataBuffer.AddValue(t.AddSeconds(i), ys[i]);
            graph.RecountAxes();
            graph.SetAll_Y_DataVisible();
            return graph;
        }

        [Fact]
        public void YAxisFitsTheDataWithATenthOfTheSpreadOnEachSide()
        {
            // The data spans 10 to 30, a spread of 20. A tenth of that is 2, so the shown range is
            // 8 to 32. The precision of 9 digits absorbs floating-point rounding.
            var graph = Graph(20, 10, 30);
            Assert.Equal(8, graph.YAxis.ShownDataMin, 9);
            Assert.Equal(32, graph.YAxis.ShownDataMax, 9);
        }

        [Fact]
        public void ALineWithoutDataShowsTheFixedRangeZeroToHundred()
        {
            // With no values there is no spread to pad, so the axis shows 0 to 100 instead.
            var graph = Graph();
            Assert.Equal(0, graph.YAxis.ShownDataMin);
            Assert.Equal(100, graph.YAxis.ShownDataMax);
        }

        [Fact]
        public void AClickOnTheLastPixelOfALegendRowSelectsThatRowsLine()
        {
            var graph = Graph(1, 2);
            graph.LinesBuffer[0].Name = "first";
            graph.LinesBuffer.AddLine().Name = "second";
            // Draw renders into graph.Bitmap, and a Graphics made from that bitmap is what the
            // legend measurement and the hit test use.
            graph.Draw();
            using (var g = Graphics.FromImage(graph.Bitmap))
            using (var font = new Font("Arial", 10))
            {
                var area = graph.Legend.GetLegendArea(g, graph.LinesArea);
                // Rows are drawn from 5 px below the box top, each max(text, 12) + 2 px high.
                int row = Math.Max((int)g.MeasureString("first", font).Height, 12) + 2;
                var line = graph.Legend.GetLineAtPos(g, graph.LinesArea, new Point(area.Left + 10, area.Top + 5 + row - 1));
                Assert.Equal("first", line.Name);
            }
        }

        [Fact]
        public void SettingTheActiveBarColourRecoloursTheActiveStyleOnly()
        {
            var bars = new BarGraph(200, 100);
            // The true argument selects the active style of bar 0. The inactive style keeps its
            // default of LightCoral.
            bars.SetBarFillColor(0, true, Color.Red);
            Assert.Equal(Color.Red.ToArgb(), bars.GetDrawingProperties(0, true).BarColor.ToArgb());
            Assert.Equal(Color.LightCoral.ToArgb(), bars.GetDrawingProperties(0, false).BarColor.ToArgb());
        }
    }
}
