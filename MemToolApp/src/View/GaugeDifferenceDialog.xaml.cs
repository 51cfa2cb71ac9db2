/*
 * Hosts a difference view with a collapsible right panel and bottom panel, binding its own layout
 * root to itself while taking the analysis owner from the inherited DataContext once loaded. Each
 * panel keeps a current size, an open flag and a remembered opened size. The size setters clamp
 * input and derive the open flag from a threshold, so a dragged splitter and the open and close
 * buttons drive the same state. Open and close methods swap between the remembered size and the
 * fixed closed size.
 */
using Fenrivel.Mvvm;
using System.Windows;
using System.Windows.Controls;


namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for AnalyzeDifferenceDialog.xaml
    /// </summary>
    public partial class GaugeDifferenceDialog : ObservableUserControl
    {
        #region Constructor

        public GaugeDifferenceDialog()
        {            
            this.InitializeComponent();
            // Only LayoutRoot binds to this control, so the control's own DataContext stays free
            // to be inherited from the parent and read in the Loaded handler.
            this.LayoutRoot.DataContext = this;

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;

            // Minimize the right panel at startup
            RightPanelWidth = RightPanelClosedWidth;
            // The panels are first forced closed with a default remembered size. The Open calls
            // below then find them closed and reopen them, so construction ends with the right
            // panel at 165 and the bottom panel at 200, both open.
            RightPanelSavedOpenedWidth = RightPanelDefaultOpenedWidth;
            RightPanelIsOpen = false;

            // Minimize the bottom panel at startup
            BottomPanelHeight = BottomPanelClosedHeight;
            BottomPanelSavedOpenedHeight = BottomPanelDefaultOpenedHeight;
            BottomPanelIsOpen = false;

            OpenRightPanel();
            OpenBottomPanel();

            Loaded += GaugeDifference_Loaded;
        }

        private void GaugeDifference_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("GaugeDifference_Loaded()");
            // Requires the inherited DataContext to be an AnalyzeDialog, otherwise the cast
            // throws. Base stays null until Loaded fires, and BtnAddRecording_Click relies on it.
            Base = (AnalyzeDialog)DataContext;
        }

        #endregion


        #region Properties

        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }

        private AnalyzeDialog _Base;
        public AnalyzeDialog Base
        {
            get { return _Base; }
            private set { SetValue(ref _Base, value, "Base"); }
        }

        // Right Panel
        private GridLength RightPanelSavedOpenedWidth;
        private GridLength RightPanelClosedWidth = new GridLength(17);
        /// <summary>
        /// Widths at or below this count as closed, so a panel dragged down to between 17 and 25
        /// reports itself closed.
        /// </summary>
        private GridLength RightPanelClosedThreshold = new GridLength(25);
        private GridLength RightPanelDefaultOpenedWidth = new GridLength(165);
        private GridLength RightPanelMaxOpenedWidth = new GridLength(250);
        private GridLength _RightPanelWidth;
        public GridLength RightPanelWidth
        {
            get { return _RightPanelWidth; }
            set
            {
                // Check the boundaries first, bounce back if exceeded
                if (value.Value > RightPanelMaxOpenedWidth.Value)
                    value = RightPanelMaxOpenedWidth;
                else if (value.Value < RightPanelClosedWidth.Value)
                    value = RightPanelClosedWidth;

                // The open flag is recomputed only when the stored width actually changes.
                // Example: setting 300 clamps to 250 and opens, 5 clamps to 17 and closes, 20
                // stays 20 and closes.
                if (SetValue(ref _RightPanelWidth, value, "RightPanelWidth"))
                {
                    if (value.Value <= RightPanelClosedThreshold.Value)
                        RightPanelIsOpen = false;
                    else
                        RightPanelIsOpen = true;
                }
            }
        }

        private bool _RightPanelIsOpen;
        public bool RightPanelIsOpen
        {
            get { return _RightPanelIsOpen; }
            set { SetValue(ref _RightPanelIsOpen, value, "RightPanelIsOpen"); }
        }

        // Bottom Panel
        private GridLength BottomPanelSavedOpenedHeight;
        private GridLength BottomPanelClosedHeight = new GridLength(17);
        /// <summary>
        /// The bottom panel uses the same scheme with a higher threshold. Heights from 17 to 50
        /// count as closed and the maximum is 400.
        /// </summary>
        private GridLength BottomPanelClosedThreshold = new GridLength(50);
        private GridLength BottomPanelDefaultOpenedHeight = new GridLength(200);
        private GridLength BottomPanelMaxOpenedHeight = new GridLength(400);
        private GridLength _BottomPanelHeight;
        public GridLength BottomPanelHeight
        {
            get { return _BottomPanelHeight; }
            set
            {
                // Check the boundaries first, bounce back if exceeded
                if (value.Value > BottomPanelMaxOpenedHeight.Value)
                    value = BottomPanelMaxOpenedHeight;
                else if (value.Value < BottomPanelClosedHeight.Value)
                    value = BottomPanelClosedHeight;

                // Example: 500 clamps to 400 and opens, 40 stays 40 and closes.
                if (SetValue(ref _BottomPanelHeight, value, "BottomPanelHeight"))
                {
                    if (value.Value <= BottomPanelClosedThreshold.Value)
                        BottomPanelIsOpen = false;
                    else
                        BottomPanelIsOpen = true;
                }
            }
        }

        private bool _BottomPanelIsOpen;
        public bool BottomPanelIsOpen
        {
            get { return _BottomPanelIsOpen; }
            set { SetValue(ref _BottomPanelIsOpen, value, "BottomPanelIsOpen"); }
        }

        #endregion

        #region Methods

        private void OpenRightPanel()
        {
            if (!RightPanelIsOpen)
            {
                Info.Log.LogTrace("DifferenceDialog.OpenRightPanel()");

                // A remembered width too small to count as open, including the zero of an unset
                // GridLength, falls back to the 165 default. Reopening therefore never lands back
                // in the closed range.
                if (RightPanelSavedOpenedWidth.Value <= RightPanelClosedThreshold.Value)
                    RightPanelSavedOpenedWidth = RightPanelDefaultOpenedWidth;

                RightPanelWidth = RightPanelSavedOpenedWidth;
                // The width setter has normally set the flag already, but this also covers the
                // case where the width did not change.
                RightPanelIsOpen = true;
            }
        }

        private void CloseRightPanel()
        {
            if (RightPanelIsOpen)
            {
                Info.Log.LogTrace("DifferenceDialog.CloseRightPanel()");

                // The current width is remembered before shrinking, so the next open restores the
                // size the user dragged to.
                RightPanelSavedOpenedWidth = RightPanelWidth;
                RightPanelWidth = RightPanelClosedWidth;
                RightPanelIsOpen = false;
            }
        }

        private void OpenBottomPanel()
        {
            if (!BottomPanelIsOpen)
            {
                Info.Log.LogTrace("DifferenceDialog.OpenBottomPanel()");

                if (BottomPanelSavedOpenedHeight.Value <= BottomPanelClosedThreshold.Value)
                    BottomPanelSavedOpenedHeight = BottomPanelDefaultOpenedHeight;

                BottomPanelHeight = BottomPanelSavedOpenedHeight;
                BottomPanelIsOpen = true;
            }
        }

        private void CloseBottomPanel()
        {
            if (BottomPanelIsOpen)
            {
                Info.Log.LogTrace("DifferenceDialog.CloseBottomPanel()");

                BottomPanelSavedOpenedHeight = BottomPanelHeight;
                BottomPanelHeight = BottomPanelClosedHeight;
                BottomPanelIsOpen = false;
            }
        }

        #endregion

        #region Event Handlers

        private void BtnAddRecording_Click(object sender, RoutedEventArgs e)
        {
            // Base must already be set by the Loaded handler.
            Base.BrowseSecondaryRecording();
        }

        private void RightPanelCloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseRightPanel();
        }

        private void RightPanelOpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenRightPanel();
        }

        private void BottomPanelCloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseBottomPanel();
        }

        private void BottomPanelOpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenBottomPanel();
        }

        #endregion
    }
}
