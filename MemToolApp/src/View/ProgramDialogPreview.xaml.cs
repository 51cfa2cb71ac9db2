/*
 * Code-behind for the program preview control; its only behaviour is writing a trace entry through
 * the shared AppInfo logger whenever its Loaded event fires.
 */
using System.Windows;
using Fenrivel.Mvvm;

namespace MemToolApp.View
{
	/// <summary>
	/// Interaction logic for ProgramDialogPreview.xaml
	/// </summary>
	public partial class ProgramDialogPreview : ObservableUserControl
	{
		public ProgramDialogPreview()
		{
			this.InitializeComponent();
            this.Loaded += ProgramDialogPreview_Loaded;
		}

        private void ProgramDialogPreview_Loaded(object sender, RoutedEventArgs e)
        {
            AppInfo.Instance.Log.LogTrace("ProgramDialogPreview_Loaded");
        }
	}
}
