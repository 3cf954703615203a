using System;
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
            var graph = Graph(20, 10, 30);
            Assert.Equal(8, graph.YAxis.ShownDataMin, 9);
            Assert.Equal(32, graph.YAxis.ShownDataMax, 9);
        }

        [Fact]
        public void ALineWithoutDataShowsTheFixedRangeZeroToHundred()
        {
            var graph = Graph();
            Assert.Equal(0, graph.YAxis.ShownDataMin);
            Assert.Equal(100, graph.YAxis.ShownDataMax);
        }
    }
}
