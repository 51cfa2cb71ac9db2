// Stand-in for CustomChromeLibrary (a window-chrome library no registry serves): the program's windows derive
// from CustomChromeWindow and put a CloseButton in their own title bars. Both are the plain WPF window and
// button; the program's own Click handlers close the windows.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CustomChromeLibrary
{
    public class CustomChromeWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // A window raises its own properties by name (ScanRateWindow's Step).
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class CloseButton : Button
    {
    }
}
