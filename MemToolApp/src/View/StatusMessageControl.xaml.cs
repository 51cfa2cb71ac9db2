/*
 * Shows a status message with one of five icons, driven by the Type and Message dependency
 * properties. Their change callbacks copy each new value into plain observable properties: Type
 * goes through NewIcon, which sets the five icon flags, and Message is copied into NewMessage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fenrivel.Mvvm;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for StatusMessageControl.xaml
    /// </summary>
    public partial class StatusMessageControl : ObservableUserControl
    {
        public StatusMessageControl()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            LayoutRoot.DataContext = this;

        }
        private StatusMessageType _NewIcon;
        private StatusMessageType NewIcon
        {
            get {return _NewIcon;}
            set
            {
                _NewIcon = value;
                // All five flags are cleared first, so at most one stays true; for NONE or any
                // value not listed below, every flag stays false.
                NoIcon = OkIcon = WaitIcon = ErrorIcon = InfoIcon = false;
                switch (value)
                {
                    case StatusMessageType.NOICON: this.NoIcon = true; break;
                    case StatusMessageType.OK: this.OkIcon = true; break;
                    case StatusMessageType.WAIT: this.WaitIcon = true; break;
                    case StatusMessageType.ERROR: this.ErrorIcon = true; break;
                    case StatusMessageType.INFO: this.InfoIcon = true; break;
               }
            }
        }
        /// <summary>
        /// The default is NONE and the callback fires only on a change, so a control that never
        /// gets a Type skips NewIcon and its flags keep their false field defaults.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(StatusMessageType), typeof(StatusMessageControl), new FrameworkPropertyMetadata(StatusMessageType.NONE, OnIconChanged));
        public StatusMessageType Type
        {
            get { return (StatusMessageType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
        private static void OnIconChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as StatusMessageControl).NewIcon = (StatusMessageType)e.NewValue;
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string),
            typeof(StatusMessageControl), new FrameworkPropertyMetadata(
            "", OnMessageChanged));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        /// <summary>
        /// Because this runs only on a change, NewMessage stays null until Message is first set to
        /// something other than its empty-string default.
        /// </summary>
        private static void OnMessageChanged(DependencyObject obj,
                DependencyPropertyChangedEventArgs e)
        {
            (obj as StatusMessageControl).NewMessage = (string)e.NewValue;
        }

        private bool _NoIcon;
        public bool NoIcon { get { return _NoIcon; } set { SetValue(ref _NoIcon, value); } }
        private bool _OkIcon;
        public bool OkIcon { get { return _OkIcon; } set { SetValue(ref _OkIcon, value); } }
        private bool _WaitIcon;
        public bool WaitIcon { get { return _WaitIcon; } set { SetValue(ref _WaitIcon, value); } }
        private bool _ErrorIcon;
        public bool ErrorIcon { get { return _ErrorIcon; } set { SetValue(ref _ErrorIcon, value); } }
        private bool _InfoIcon;
        public bool InfoIcon { get { return _InfoIcon; } set { SetValue(ref _InfoIcon, value); } }
        private string _NewMessage;
        public string NewMessage { get { return _NewMessage; } set { SetValue(ref _NewMessage, value); } }
    }
}
