using System.Windows;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for EventEditWindow.xaml: edits the ActiveEvent of its host (the plot or
    /// the event list) in an EventEditControl, and closes when the control asks to.
    /// </summary>
    public partial class EventEditWindow : Window
    {
        /// <summary>
        /// The host must have an ActiveEvent property; it is set after the window is built, so the
        /// editor follows it through the binding.
        /// </summary>
        public EventEditWindow(object host)
        {
            InitializeComponent();
            DataContext = host;
        }

        /// <summary>
        /// True edits an event of the recording in place; false adds the event as a new one.
        /// </summary>
        public bool IsEdit
        {
            get { return EventEditCtrl.EventEditModify; }
            set { EventEditCtrl.EventEditModify = value; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EventEditCtrl.SetFocus();
        }

        private void EventEditCtrl_CloseRequest()
        {
            Close();
        }
    }
}
