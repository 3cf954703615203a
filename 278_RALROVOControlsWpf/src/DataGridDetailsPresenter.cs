/*
 * Row-details presenter that reports a height of 0 when its content needs no more than one unit,
 * the thickness taken for a horizontal grid line. An empty details area therefore adds no thin
 * strip. Measure and arrange apply the same cutoff, and a height of exactly 1 also collapses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RALROVO.Controls.Wpf
{
    public class DataGridDetailsPresenter : System.Windows.Controls.Primitives.DataGridDetailsPresenter
    {
        private double m_HorizontalGridLineThickness = 1;

        #region MeasureOverride

        protected override Size MeasureOverride(Size availableSize)
        {
            var desiredSize = base.MeasureOverride(availableSize);

            if (desiredSize.Height <= m_HorizontalGridLineThickness)
            {
                desiredSize.Height = 0;
            }

            return desiredSize;
        }
        #endregion

        #region ArrangeOverride

        protected override Size ArrangeOverride(Size finalSize)
        {
            var desiredSize = base.ArrangeOverride(finalSize);

            if (desiredSize.Height <= m_HorizontalGridLineThickness)
            {
                desiredSize.Height = 0;
            }

            return desiredSize;
        }
        #endregion
    }
}
