/*
 * Attached properties that give GridViewColumn a Visibility it lacks. Hiding a hidable column
 * saves its Width and CellTemplate into LastWidth and LastCellTemplate, then sets the width to 0
 * and clears the template; showing it restores both. IsHidable defaults to true; when it is false,
 * Visibility changes are stored but leave the column unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    public class GridViewColumnExtension
    {

        #region Visibility

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.RegisterAttached("Visibility",
            typeof(Visibility), typeof(GridViewColumnExtension), new FrameworkPropertyMetadata(Visibility.Visible,
              (d, e) =>
              {
                  // On targets other than GridViewColumn the value is only stored.
                  if (d is GridViewColumn)
                  {
                      var gvc = d as GridViewColumn;
                      if (GetIsHidable(gvc))
                      {
                          // LastWidth defaults to NaN, so showing a column that was never hidden
                          // sets Width to NaN, which GridViewColumn treats as auto-size.
                          if ((Visibility)e.NewValue == Visibility.Visible)
                          {
                              gvc.CellTemplate = GetLastCellTemplate(gvc);
                              gvc.Width = GetLastWidth(gvc);
                          }
                          else
                          {
                              // Hidden and Collapsed both take this branch. Width and template are
                              // saved before they are cleared; in the other order the saved values
                              // would be 0 and null.
                              SetLastWidth(gvc, gvc.Width);
                              gvc.Width = 0;
                              SetLastCellTemplate(gvc, gvc.CellTemplate);
                              gvc.CellTemplate = null;
                          }
                      }
                  }
              }));

        public static Visibility GetVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(VisibilityProperty);
        }

        public static void SetVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(VisibilityProperty, value);
        }

        #endregion

        #region LastWidth

        public static readonly DependencyProperty LastWidthProperty = DependencyProperty.RegisterAttached("LastWidth",
            typeof(double), typeof(GridViewColumnExtension), new UIPropertyMetadata(double.NaN));

        public static double GetLastWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(LastWidthProperty);
        }

        public static void SetLastWidth(DependencyObject obj, double value)
        {
            obj.SetValue(LastWidthProperty, value);
        }
        #endregion

        #region LastCellTemplate

        /// <summary>
        /// Holds the cell template while the column is hidden; null by default.
        /// </summary>
        public static readonly DependencyProperty LastCellTemplateProperty = DependencyProperty.RegisterAttached("LastCellTemplate",
            typeof(DataTemplate), typeof(GridViewColumnExtension), new UIPropertyMetadata(null));


        public static DataTemplate GetLastCellTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(LastCellTemplateProperty);
        }

        public static void SetLastCellTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(LastCellTemplateProperty, value);
        }
        #endregion

        #region IsHidable

        /// <summary>
        /// Defaults to true. ColumnProxy binds to this property for both DataGridColumn and
        /// GridViewColumn.
        /// </summary>
        public static readonly DependencyProperty IsHidableProperty = DependencyProperty.RegisterAttached("IsHidable",
            typeof(bool), typeof(GridViewColumnExtension), new UIPropertyMetadata(true));

        public static bool GetIsHidable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHidableProperty);
        }

        public static void SetIsHidable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHidableProperty, value);
        }
        #endregion
    }
}
