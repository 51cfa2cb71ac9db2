/*
 * Creates or edits a single memory-tool event: its description, orientation and optional depth.
 * The constructor binds three staging properties one way from the event's description, depth and
 * orientation, so the user edits copies that reach the event only when OK is pressed. OK picks the
 * event type from whether a depth is included. It inserts the event into the active recording when
 * EventEditModify is false, and gives a note without text a default description. Delete removes
 * the event from the recording. OK, Delete and Cancel each raise CloseRequest so the host can
 * close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using Fenrivel.Mvvm;
using MemToolApp.Resx;
using MemToolApp.Converters;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for EventEditControl.xaml
    /// </summary>
    public partial class EventEditControl : ObservableUserControl
    {
        // Events 
        public delegate void CloseRequestEventHandler();
        /// <summary>
        /// Raised with the null-conditional operator, so having no subscriber is allowed.
        /// </summary>
        public event CloseRequestEventHandler CloseRequest;

        // Dependency Properties 
        public static readonly DependencyProperty EventProperty =
            DependencyProperty.Register("Event", typeof(MemoryToolEvent), typeof(EventEditControl),
                new FrameworkPropertyMetadata(new MemoryToolEvent(TimeSpan.Zero, MemoryToolEvent.EventType.Note, 0, 0, double.NaN, 0, 0, 0, 0, 0, 0, 0, 0, null)));

        public static readonly DependencyProperty NewDescriptionProperty =
            DependencyProperty.Register("NewDescription", typeof(string), typeof(EventEditControl),
                new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty NewDepthProperty =
            DependencyProperty.Register("NewDepth", typeof(double), typeof(EventEditControl),
                new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// False means OK inserts Event as a new event. True means the edits are applied in place
        /// and nothing is inserted.
        /// </summary>
        public static readonly DependencyProperty EventEditModifyProperty =
            DependencyProperty.Register("EventEditModify", typeof(bool), typeof(EventEditControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty NewOrientationProperty =
            DependencyProperty.Register("NewOrientation", typeof(int), typeof(EventEditControl),
                new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        // Properties
        public MemoryToolEvent Event
        {
            get { return (MemoryToolEvent)GetValue(EventProperty); }
            set { SetValue(EventProperty, value); }
        }

        public string NewDescription
        {
            get { return (string)GetValue(NewDescriptionProperty); }
            set { SetValue(NewDescriptionProperty, value); }
        }

        public double NewDepth
        {
            get { return (double)GetValue(NewDepthProperty); }
            set { SetValue(NewDepthProperty, value); }
        }

        public bool EventEditModify
        {
            get { return (bool)GetValue(EventEditModifyProperty); }
            set { SetValue(EventEditModifyProperty, value); }
        }

        public int NewOrientation
        {
            get { return (int)GetValue(NewOrientationProperty); }
            set { SetValue(NewOrientationProperty, value); }
        }

        // objects 
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }


        public EventEditControl()
        {
            Recordings = RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;
            InitializeComponent();

            // The depth limits are given in meters, 0 and 30000, and converted through the
            // configured depth unit. This must come after InitializeComponent, which creates
            // DepthUD.
            DepthUD.Minimum = AppConfig.Instance.Screen.Depth.FromMeters(0);
            DepthUD.Maximum = AppConfig.Instance.Screen.Depth.FromMeters(30000);

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;

            // stage descriptor for display to user 
            Binding nd = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Event.Description"),
                Mode = BindingMode.OneWay,
            };
            this.SetBinding(NewDescriptionProperty, nd);

            // The converter turns a NaN depth, meaning no depth, into zero so the numeric control
            // always holds a number.
            Binding nl = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Event.Depth"),
                Converter = new DoubleNaNToZeroExtension(),
                Mode = BindingMode.OneWay
            };
            this.SetBinding(NewDepthProperty, nl);

            Binding no = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Event.Orientation"),
                Mode = BindingMode.OneWay
            };

            this.SetBinding(NewOrientationProperty, no);
            this.Loaded += EventEditControl_Loaded;
        }

        void EventEditControl_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("EventEditControl_Loaded()");
        }


        void EventEditDialog_DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("EventEditDialog_Delete event " + Event.EventNumber);
            ActiveRecording.DeleteEvent(Event);
            CloseRequest?.Invoke();
        }

        void EventEditDialog_OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("EventEditDialog_Ok(), event " + Event.EventNumber);

            // Staged values are written to the event only here, so Cancel leaves the event as it
            // was.
            Event.Description = NewDescription;
            Event.Orientation = NewOrientation;
            // An unchecked depth box stores NaN, which marks the event as having no depth.
            if (IncludeDepthCB.IsChecked.Value)
                Event.Depth = NewDepth;
            else
                Event.Depth = double.NaN;
            // autoselect event type based on included fields
            if (!double.IsNaN(Event.Depth))
                Event.Type = MemoryToolEvent.EventType.Depth;
            else 
            {
                if (Event.Type == MemoryToolEvent.EventType.Depth)
                   Event.Type = MemoryToolEvent.EventType.Note;
            }
            if (!this.EventEditModify)
            {
                Info.Log.LogInfo("EventEditDialog_Ok() add " + Event.Summary);
                // Only new events are inserted. The flags below turn on display of the new event's
                // category so it is not hidden.
                ActiveRecording.InsertEvent(Event, false);
                // make sure events are visible 
                if (Event.Type == MemoryToolEvent.EventType.Note)
                    ActiveRecording.ShowNoteEvents = true;
                else if (Event.Type == MemoryToolEvent.EventType.Depth)
                    ActiveRecording.ShowDepthEvents = true;
            }
            else
            {
                Info.Log.LogInfo("EventEditDialog_Ok() edit " + Event.Summary);
            }
            // if note type and no descriptor use default
            if ((Event.Type == MemoryToolEvent.EventType.Note) && string.IsNullOrEmpty(Event.Description))
            {
                Event.Description = string.Format(Main.Event_Default_Description, Event.EventNumber);
            }
            CloseRequest?.Invoke();
        }

        private void EventEditDialog_OrientationBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            if (btn != null)
            {
                // The value starts from the current orientation, so a button not listed leaves it
                // unchanged. The eight buttons map clockwise from upper right as 0 to top as 7;
                // for example, Bottom gives 3.
                var selidx = NewOrientation;
                if (btn == this.UpperRight)
                    selidx = 0;
                else if (btn == this.Right)
                    selidx = 1;
                else if (btn == this.LowerRight)
                    selidx = 2;
                else if (btn == this.Bottom)
                    selidx = 3;
                else if (btn == this.LowerLeft)
                    selidx = 4;
                else if (btn == this.Left)
                    selidx = 5;
                else if (btn == this.UpperLeft)
                    selidx = 6;
                else if (btn == this.Top)
                    selidx = 7;
                this.NewOrientation = selidx;
                Info.Log.LogTrace("EventEditDialog_Orientation " + this.NewOrientation);
            }
        }

        void EventEditDialog_CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("EventEditControl_Cancel");
            CloseRequest?.Invoke();
        }

        /// <summary>
        /// sets focus to default control 
        /// </summary>
        public void SetFocus()
        {
            // Meant to be called by the host to place keyboard focus in the description box.
            Keyboard.Focus(DescriptionTB);
        }

        void OnKeyDownCheckForEnter(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if ((tb != null) && tb.IsFocused)
            {
                // Return moves focus to the next control, as Tab would. The event is not marked
                // handled, so the key keeps routing.
                if (e.Key == Key.Return)
                {
                    if (e.Key == Key.Return)
                    {
                        var request = new TraversalRequest(FocusNavigationDirection.Next);
                        tb.MoveFocus(request);
                    }
                }
            }
        }
    }
}
