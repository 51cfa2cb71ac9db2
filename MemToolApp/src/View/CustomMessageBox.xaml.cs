#pragma warning disable 1591

namespace MemToolApp.View
{
    using Lorvarix.RepositoryLib;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : CustomChromeLibrary.CustomChromeWindow
    {
        /// <summary>
        /// Sets every button and icon flag off and the result to None, so a box built this way
        /// shows no buttons until a caller turns some on.
        /// </summary>
        private CustomMessageBox()
        {
            InitializeComponent();

            // Follows the UI culture chosen through the localization library, so right-to-left
            // languages mirror the layout of the box.
            if(Infralution.Localization.Wpf.CultureManager.UICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }

            this.Title = "";
            this.ShowYesButton = false;
            this.ShowNoButton = false;
            this.ShowOkButton = false;
            this.ShowCancelButton = false;

            this.Result = CustomMessageBoxResult.None;

            // The Left and Top overrides report the real window position until a caller assigns
            // one. Starting both flags false keeps that behaviour.
            leftSet = false;
            topSet = false;
            _Left = this.Left;
            _Top = this.Top;
        }


        /// <summary>
        /// Constructor for CustomMessageBox
        /// </summary>
        /// <param name="message">Message to display in the box</param>
        /// <param name="title">Title of the box</param>
        /// <param name="icon">Icon to use with the box</param>
        /// <param name="buttons">Buttons to show in the box</param>
        public CustomMessageBox(
            string message,
            string title,
            CustomMessageBoxType icon,
            CustomMessageBoxButtons buttons)
        {
            // The XAML bindings read Title, Message and the Show*Button flags through
            // RelativeSource. These are plain properties with no change notification, so they must
            // be set here, before the window is shown.
            InitializeComponent();

            this.FlowDirection = Infralution.Localization.Wpf.CultureManager.UICulture.TextInfo.IsRightToLeft
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;

            this.Title = title;
            this.Message = message;

            // Clears all icon flags first, so exactly one is set for a known type and none for any
            // other value.
            this.OkIcon = this.ErrorIcon = this.InfoIcon = this.QuestionIcon = this.WarnIcon = false;
            switch (icon)
            {
                case CustomMessageBoxType.OK:
                    this.OkIcon = true;
                    break;
                case CustomMessageBoxType.ERROR:
                    this.ErrorIcon = true;
                    break;
                case CustomMessageBoxType.INFO:
                    this.InfoIcon = true;
                    break;
                case CustomMessageBoxType.QUESTION:
                    this.QuestionIcon = true;
                    break;
                case CustomMessageBoxType.WARN:
                    this.WarnIcon = true;
                    break;

            }

            // The default branch below leaves every button hidden. The only way out of such a box
            // is then the close button in the title bar.
            this.ShowYesButton = this.ShowNoButton = this.ShowOkButton = false;
            switch (buttons)
            {
                case CustomMessageBoxButtons.Ok:
                    this.ShowOkButton = true;
                    break;
                case CustomMessageBoxButtons.YesNo:
                    this.ShowNoButton = true;
                    this.ShowYesButton = true;
                    break;
                case CustomMessageBoxButtons.OkCancel:
                    this.ShowOkButton = true;
                    this.ShowCancelButton = true;
                    break;
                case CustomMessageBoxButtons.YesNoCancel:
                    this.ShowNoButton = true;
                    this.ShowYesButton = true;
                    this.ShowCancelButton = true;
                    break;
                default:
                    break;
            }
        }



        #region Properties

        /// <summary>
        /// Left and Top hide the Window members. A value assigned before the window is loaded is
        /// kept here and applied in the Loaded handler, in place of the centring over the owner.
        /// </summary>
        private bool leftSet;
        private bool topSet;
        private double _Left;
        private double _Top;
        /// <summary>
        /// Only a call through a CustomMessageBox reference reaches this member. A call through a
        /// Window or base-class reference moves the window directly and bypasses the stored value.
        /// </summary>
        public new double Left
        {
            get
            {
                // Until a caller assigns Left, this returns the live window position.
                double retval = base.Left;
                if (leftSet)
                {
                    retval = _Left;
                }
                return retval;
            }
            set {
                leftSet = true;
                _Left = value;
            }
        }
        public new double Top
        {
            get
            {
                // Until a caller assigns Top, this returns the live window position.
                double retval = base.Top;
                if (topSet)
                {
                    retval = _Top;
                }
                return retval;
            }
            set
            {
                topSet = true;
                _Top = value;
            }
        }




        /// <summary>
        /// Result of the message box
        /// </summary>
        public CustomMessageBoxResult Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets/sets whether to show the OK icon
        /// </summary>
        public bool OkIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to show the Error icon
        /// </summary>
        public bool ErrorIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to show the Info icon
        /// </summary>
        public bool InfoIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to show the Question icon
        /// </summary>
        public bool QuestionIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to show the Warn icon
        /// </summary>
        public bool WarnIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Get/sets whether to show the Yes button
        /// </summary>
        public bool ShowYesButton
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to the No button
        /// </summary>
        public bool ShowNoButton
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to show the OK button
        /// </summary>
        public bool ShowOkButton
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/sets whether to show the Cancel button
        /// </summary>
        public bool ShowCancelButton
        {
            get;
            set;
        }

        /// <summary>
        /// Message to show in the message box
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Shows the message box
        /// </summary>
        /// <param name="owner">Owning window (ie the main window)</param>
        /// <returns>Result from the dialog box</returns>
        public CustomMessageBoxResult Show(Window owner = null)
        {
            // If no owner is given, the application main window is used. The dialog then centres
            // over that window and stays in front of it.
            if (owner != null)
            {
                Owner = owner;
            }
            else
            {
                Owner = Application.Current.MainWindow;
            }
            // Blocks until one of the click handlers sets DialogResult, which closes the modal
            // window.
            ShowDialog();
            return this.Result;
        }

        #endregion Methods


        #region Event Handlers

        /// <summary>
        /// Positions the message box and ensures its size and title are correct
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void CustomChromeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // instantiate window centered over the main window (or owner)
            if (leftSet)
            {
                // A caller-supplied position takes precedence over centring.
                base.Left = _Left;
            }
            else if (this.Owner != null)
            {
                // Centres over the owner using ActualWidth, which is only known once layout has
                // run in Loaded. Example: an owner at Left 100 with Width 800 and a box 300 wide
                // gives 100 + (800 - 300) / 2 = 350.
                base.Left = this.Owner.Left + ((this.Owner.Width - this.ActualWidth) / 2);
            }
            if(topSet)
            {
                base.Top = _Top;
            }
            else if (this.Owner != null)
            {
                // Same centring rule applied vertically, using ActualHeight.
                base.Top = this.Owner.Top + ((this.Owner.Height - this.ActualHeight) / 2);
            }
        }

        /// <summary>
        /// Event handler for clicking the close button. Stores the result and closes the window.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it. Result is set
            // first so that Show returns the right value.
            this.Result = CustomMessageBoxResult.Close;
            this.DialogResult = true;
        }

        /// <summary>
        /// Event handler for clicking the Yes button. Stores the result and closes the window.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = CustomMessageBoxResult.Yes;
            this.DialogResult = true;
        }

        /// <summary>
        /// Event handler for clicking the No button. Stores the result and closes the window.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = CustomMessageBoxResult.No;
            this.DialogResult = true;
        }

        /// <summary>
        /// Event handler for clicking the OK button. Stores the result and closes the window.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = CustomMessageBoxResult.Ok;
            this.DialogResult = true;
        }

        /// <summary>
        /// Event handler for clicking the Cancel button. Stores the result and closes the window.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = CustomMessageBoxResult.Cancel;
            this.DialogResult = true;
        }

        private void CustomChromeWindow_ContentRendered(object sender, EventArgs e)
        {
            // Forces a redraw once the content has first been rendered, which suits a window that
            // sizes itself to its content.
            InvalidateVisual();
        }


        #endregion Event Handlers





    }
}
