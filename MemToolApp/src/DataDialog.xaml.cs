using Fenrivel.Mvvm;
using System.Windows;

namespace MemToolApp
{
	/// <summary>
	/// Interaction logic for DataDialog.xaml: the data screen of the active recording, with its
	/// plot and the data list, events, recording info, tool usage, save and quick report panels.
	/// </summary>
	public partial class DataDialog : ObservableUserControl
	{
		public AppInfo Info { get; private set; }

		public DataDialog()
		{
			InitializeComponent();
			// The child views read this dialog from their inherited DataContext.
			LayoutRoot.DataContext = this;
			Info = AppInfo.Instance;

			// The quick report renders the plot of this screen through MainViewModel.DataModel.
			var locator = (ViewModel.ViewModelLocator)Application.Current.FindResource("Locator");
			locator.MainViewModel.DataModel = this;

			Loaded += DataDialog_Loaded;
		}

		private void DataDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Info.Log.LogTrace("DataDialog_Loaded()");
		}

		/// <summary>
		/// Writes the plot, at its size on screen, to an image file.
		/// </summary>
		public void SaveImageFile(string path)
		{
			PTPlot.SaveImageFile(path, (int)PTPlot.ActualWidth, (int)PTPlot.ActualHeight);
		}
	}
}
