/*
 * Window code-behind that creates one view model, makes it the binding context, and passes each of
 * three button clicks straight to a matching view-model method.
 */
using System.Windows;

namespace PellaNo
{
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            _viewModel = new MainWindowViewModel();
            // Bindings declared in the window resolve against this instance, so the click handlers
            // and the display share the same state.
            DataContext = _viewModel;
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ScanNetworkAdapters();
        }

        private void ConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfigureAdapter();
        }

        private void RestoreDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RestoreAdapterToDefault();
        }
    }
}
