using Fenrivel.Mvvm;
using MemToolApp.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace MemToolApp
{
	/// <summary>
	/// Interaction logic for GradientDialog.xaml: the gradient tab of the analyze screen. It raises
	/// "UpdatePlot" whenever the gradient plot has to load the active gradient sequence again.
	/// </summary>
	public partial class GradientDialog : ObservableUserControl
	{
		public AppInfo Info { get; private set; }
		public Recording ActiveRecording { get; private set; }

		public GradientDialog()
		{
			InitializeComponent();
			// The gradient plot reads this dialog from its inherited DataContext.
			LayoutRoot.DataContext = this;

			Info = AppInfo.Instance;
			ActiveRecording = RecordingManager.Instance.ActiveRecording;
			ActiveRecording.PropertyChanged += ActiveRecording_PropertyChanged;

			Loaded += GradientDialog_Loaded;
		}

		private void GradientDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Info.Log.LogTrace("GradientDialog_Loaded()");
			// Queued behind the Loaded handlers, so the plot has subscribed when it is told to load.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => OnPropertyChanged("UpdatePlot")));
		}

		private void ActiveRecording_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Recording":
				case "UpdateGradients":
					OnPropertyChanged("UpdatePlot");
					break;
			}
		}
	}
}
