/*
 * Modal notice that a newer application version is available. The constructor formats the message
 * from the running and latest versions, follows the UI culture's text direction, and picks buttons
 * by the interactive flag. Left and Top are hidden, so a caller's position is only stored and then
 * applied when the window loads; without one, the dialog is centred on its owner. Each button logs
 * its click and sets DialogResult to true, which closes the dialog. Download also opens the update
 * URL, and Ignore records the latest version in the configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CustomChromeLibrary;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for UpdateDialog.xaml
    /// </summary>
    public partial class UpdateDialog : CustomChromeWindow
    {
        /// <summary>
        /// Shared singletons, read by the bindings and the button handlers.
        /// </summary>
        public AppInfo Info = AppInfo.Instance;
        public AppConfig Cfg = AppConfig.Instance;

        /// <summary>
        /// Set once a caller assigns Left or Top through this class; the Loaded handler then uses
        /// the stored value instead of centring.
        /// </summary>
        private bool leftSet;
        private bool topSet;
        public UpdateManager.AppUpdateInfo UpdateInfo;
        private double _Left;
        private double _Top;

        public UpdateDialog(UpdateManager.AppUpdateInfo info, bool interactive = false)
        {
            InitializeComponent();
            this.LayoutRoot.DataContext = this;

            if (Infralution.Localization.Wpf.CultureManager.UICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }

            // Default owner; Show replaces it with the window it is given.
            this.Owner = System.Windows.Application.Current.MainWindow;

            this.leftSet = false;
            this.topSet = false;
            this._Left = base.Left;
            this._Top = base.Top;

            this.UpdateInfo = info;

            string msg = string.Format(Resx.Main.Update_Dialog_UpdateAvailable_Message, this.Info.AppVersionStr,
                                            this.UpdateInfo.LatestVersion.ToString());
            // Turns the two-character sequence backslash-n in the resource text into real line
            // breaks.
            this.Message = msg.Replace("\\n", "\n");

            // Interactive: Cancel shown, Remind and Ignore hidden, ButtonCount 2; otherwise the
            // reverse, with ButtonCount 3.
            this.ShowRemindBtn = !interactive;
            this.ShowIgnoreBtn = !interactive;
            this.ShowCancelBtn = interactive;
            this.ButtonCount = (interactive) ? 2 : 3;
        }

        /// <summary>
        /// Hides Window.Left. Setting it stores the value without moving the window until Loaded,
        /// and reading returns the stored value once set. Assignments through a Window-typed
        /// reference reach the base property directly.
        /// </summary>
        public new double Left
        {
            get
            {
                double value = base.Left;
                if (leftSet) { value = _Left; }
                return value;
            }
            set
            {
                leftSet = true;
                _Left = value;
            }
        }

        public new double Top
        {
            get
            {
                double value = base.Top;
                if (topSet) { value = _Top; }
                return value;
            }
            set
            {
                topSet = true;
                _Top = value;
            }
        }

        public string Message { get; private set; }
        public bool ShowRemindBtn { get; set; }
        public bool ShowIgnoreBtn { get; set; }
        public bool ShowCancelBtn { get; set; }
        public int ButtonCount { get; set; }

        public void Show(Window owner = null)
        {
            if (owner != null)
            {
                this.Owner = owner;
            }
            else
            {
                this.Owner = System.Windows.Application.Current.MainWindow;
            }

            // Blocks until a button sets DialogResult.
            this.ShowDialog();
        }

        #region Event Handlers
        private void CustomChromeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (leftSet)
            {
                base.Left = this._Left;
            }
            else if (this.Owner != null)
            {
                // Centres on the owner horizontally, e.g. owner Left 100, Width 800 and dialog
                // width 400 give 100 + (800 - 400) / 2 = 300; Top works the same with heights.
                base.Left = this.Owner.Left + (this.Owner.Width - this.ActualWidth) / 2;
            }

            if (topSet)
            {
                base.Top = this._Top;
            }
            else if (this.Owner != null)
            {
                base.Top = this.Owner.Top + (this.Owner.Height - this.ActualHeight) / 2;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("UpdateDialog.CloseButton_Click()");
            this.DialogResult = true;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("UpdateDialog.DownloadButton_Click()");
            // UseShellExecute lets the shell open the URL with its registered handler rather than
            // run it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this.UpdateInfo.DownloadURL) { UseShellExecute = true });
            this.DialogResult = true;
        }

        private void RemindButton_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("UpdateDialog.RemindButton_Click()");
            this.DialogResult = true;
        }

        private void IgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("UpdateDialog.IgnoreButton_Click()");
            // Stores the latest version string as the ignored version in the shared configuration.
            Cfg.IgnoredUpdateVersion = this.UpdateInfo.LatestVersion.ToString();
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("UpdateDialog.CancelButton_Click()");
            this.DialogResult = true;
        }

        private void CustomChromeWindow_ContentRendered(object sender, EventArgs e)
        {
            // Forces a redraw once the content has first been rendered.
            this.InvalidateVisual();
        }
        #endregion      
    }
}
