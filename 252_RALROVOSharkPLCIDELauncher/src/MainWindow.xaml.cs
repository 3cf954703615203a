/*
 * Ties the window to its view model, so the view model can close this window.
 */
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Launcher
{
public partial class MainWindow : Window
{
public MainWindow(MainWindowViewModel viewModel)
{
viewModel.CloseWindowAction = () => Close();
this.DataContext = viewModel;
InitializeComponent();
}
}
}
