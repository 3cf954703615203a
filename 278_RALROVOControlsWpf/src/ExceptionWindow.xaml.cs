/*
 * Shows a modal dialog for an exception and returns whether the user chose to retry or abort. The
 * static Show method builds the window, picks its owner, binds the exception as the DataContext,
 * applies any given brushes, then blocks on ShowDialog. The two button handlers store the choice
 * in Result before closing, and Show reads Result once ShowDialog returns.
 */
using RALROVO.Core.Utility;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// 異常發生時，顯示的對話窗
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        /// <summary>
        /// Backing field for Result; only the button handlers assign it, so closing the window any
        /// other way leaves the enum's default value.
        /// </summary>
        private ExceptionHandlingOption m_DialogResultEx;
        public ExceptionHandlingOption Result { get { return m_DialogResultEx; } set { m_DialogResultEx = value; } }

        public ExceptionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 視窗標題
        /// </summary>
        public new string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Declared with new, so it hides Window.TitleProperty; setting Title through this type
        /// stores the value here rather than in the base Window title.
        /// </summary>
        public static readonly new DependencyProperty TitleProperty =
       DependencyProperty.Register("Title", typeof(string), typeof(ExceptionWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 試試、放棄區的背景色
        /// </summary>
        public Brush BottomBarBackground
        {
            get { return (Brush)GetValue(BottomBarBackgroundProperty); }
            set { SetValue(BottomBarBackgroundProperty, value); }
        }

        public static readonly DependencyProperty BottomBarBackgroundProperty =
       DependencyProperty.Register("BottomBarBackground", typeof(Brush), typeof(ExceptionWindow), new PropertyMetadata(System.Windows.Media.Brushes.WhiteSmoke));

        #region 按鈕事件
        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before DialogResult, because setting DialogResult ends ShowDialog and
            // Show reads Result right after.
            this.Result = ExceptionHandlingOption.Retry;
            this.DialogResult = true;
            Close();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = ExceptionHandlingOption.Abort;
            this.DialogResult = true;
            Close();
        }
        #endregion

        /// <summary>
        /// 顯示異常對話框。
        /// </summary>
        /// <param name="exception">Handling exception.</param>
        /// <param name="title">Handling title.</param>
        /// <param name="background">Handling exception window background color.</param>
        /// <param name="foreground">Handling exception window foreground color.</param>
        /// <param name="bottomBarBackground">Handling bottom bar background color.</param>
        public static ExceptionHandlingOption Show(Exception exception, string title, Brush background = default(Brush), Brush foreground = default(Brush), Brush bottomBarBackground = default(Brush))
        {
            // The window centers over its owner and sizes to its content. The owner is the first
            // active window, or the main window if none is active.
            var win = new ExceptionWindow()
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
            };
            //設定 MessageBox 的位置要顯示在哪個視窗上面
            //抓到那個顯示中的視窗
            win.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;
            win.DataContext = exception;
            // Once loaded, focus moves to the first focusable element so the dialog works from the
            // keyboard at once.
            win.Loaded += (sender, e) =>
            {
                var w = sender as Window;
                w?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            };
            win.Title = title;

            // A null brush leaves the value from the markup or style in place.
            if (background != null)
                win.Background = background;

            if (foreground != null)
                win.Foreground = foreground;

            if (bottomBarBackground != null)
                win.BottomBarBackground = bottomBarBackground;

            // Blocks until a button handler or the user closes the window.
            win.ShowDialog();
            return win.Result;
        }
    }
}
