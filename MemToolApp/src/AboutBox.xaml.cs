/*
 * Shows a dialog that sets its layout direction from the current UI culture, exposes the shared
 * AppInfo instance as Info, and closes when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace MemToolApp
{
    public partial class AboutBox : Window
    {
        public AppInfo Info { get; private set; }

        public AboutBox()
        {
            InitializeComponent();
            // The direction is read once here, when the window is built.
            if (Infralution.Localization.Wpf.CultureManager.UICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
            this.Info = AppInfo.Instance;
        }

        public AboutBox(Window parent)
            : this()
        {
            this.Owner = parent;
        }

        private void OKButton_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
