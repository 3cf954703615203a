using System;
using System.Windows;
using RALROVO.Diagrams.Wpf.Utilities;
using Xunit;

namespace RALROVO.Tests.Diagrams
{
    /// <summary>
    /// The FBD editor's snapping grid (300's Grid, as FbdEditor sets it on its diagram: origin 0,0,
    /// cells of 20): a moved selection's corner is aligned to the nearest grid point
    /// (SelectionMoveAction), a link's edited point snaps to a grid line only within an eighth of a
    /// cell (LineEditGesture). RALROVO.Diagrams refers to WPF, which Mono lacks: loaded into the
    /// tests' domain it would make every later scan of the loaded types fail, so the job runs in a
    /// domain of its own (the grid itself needs only WindowsBase's Point and Vector).
    /// </summary>
    public class DiagramGridTests
    {
        [Fact]
        public void FbdGrid_AlignsMovedCornerToNearestCell_SnapsLinkPointOnlyWithinAnEighthOfACell()
        {
            var domain = AppDomain.CreateDomain("Diagrams tests", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var job = (DiagramGridJob)domain.CreateInstanceAndUnwrap(typeof(DiagramGridJob).Assembly.FullName, typeof(DiagramGridJob).FullName);
                Assert.Equal("40,40 | 40,45 | 20,17.5", job.Run());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class DiagramGridJob : MarshalByRefObject
    {
        public string Run()
        {
            var grid = new Grid(new Point(0.0, 0.0), 20f);
            Vector corner = grid.AlignVector(new Vector(47, 31));
            double snappedX = grid.SnapHorizontal(41), freeY = grid.SnapVertical(45);
            Vector vertex = grid.SnapVector(new Vector(18, 17.5));
            return FormattableString.Invariant($"{corner.X},{corner.Y} | {snappedX},{freeY} | {vertex.X},{vertex.Y}");
        }
    }
}
