/*
 * Lets the user enter a duration through the DigitsUpDown spinner, the TimeScaleComboBox and the
 * ZeroPtOneSeconds check box. A multi-binding built in the constructor feeds those three inputs
 * through DisplayTimeToTimeSpan into NewValue. InitialValue is clamped to MinValue..MaxValue by
 * coercion and then copied into currentValue, which ResetToInitialValue and the Max button also
 * assign.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Fenrivel.Mvvm;
using MemToolApp.Converters;
using Lorvarix.MemoryToolLib;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for TimeEntryControl.xaml
    /// </summary>
    public partial class TimeEntryControl : ObservableUserControl
    {
        #region Constants
        const int SECONDS_IN_MINUTE = 60;
        const int MINUTES_IN_HOUR = 60;
        const int HOURS_IN_DAY = 24;
        /// <summary>
        /// 60 * 60 gives 3600 seconds per hour, and 3600 * 24 gives 86400 seconds per day.
        /// </summary>
        const int SECONDS_IN_HOUR = (SECONDS_IN_MINUTE * MINUTES_IN_HOUR);
        const int SECONDS_IN_DAY = (SECONDS_IN_HOUR * HOURS_IN_DAY);
        #endregion

        public TimeEntryControl()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            MultiBinding timeBinding = new MultiBinding();
            // The converter receives the source values in the order they are added below (spinner
            // Value, combo SelectedValue, check box IsChecked), so reordering the Add calls
            // changes what it gets.
            timeBinding.Converter = new DisplayTimeToTimeSpan();
            timeBinding.Mode = BindingMode.OneWay;
            var digitVal = new Binding { Source = this.DigitsUpDown, Path = new PropertyPath("Value"), Mode = BindingMode.OneWay };
            var digitScale = new Binding { Source = this.TimeScaleComboBox, Path = new PropertyPath("SelectedValue"), Mode = BindingMode.OneWay };
            var ZeroSeconds = new Binding { Source = this.ZeroPtOneSeconds, Path = new PropertyPath("IsChecked"), Mode = BindingMode.OneWay }; 
            timeBinding.Bindings.Add(digitVal);
            timeBinding.Bindings.Add(digitScale);
            timeBinding.Bindings.Add(ZeroSeconds);
            // In OneWay mode NewValue follows the child controls and nothing flows back; assigning
            // NewValue locally from code would replace this binding.
            this.SetBinding(NewValueProperty, timeBinding);
            ForcePropertyChange = true;
            TimeScaleComboBox.SelectedItem = ComboSeconds;
            Reset = false;
            ForcePropertyChange = false;
        }
        private bool _Reset;
        public bool Reset
        { get { return _Reset; } set { SetValue(ref _Reset, value); } }

        public TimeSpan MaxValue
        {
            get { return (TimeSpan)GetValue(_MaxValue); }
            set { SetValue(_MaxValue, value); }
        }
        public TimeSpan MinValue
        {
            get { return (TimeSpan)GetValue(_MinValue); }
            set { SetValue(_MinValue, value); }
        }
        public bool AllowDays
        {
            get { return (bool)GetValue(_AllowDays); }
            set { SetValue(_AllowDays, value); }
        }
        public bool ShowPtOneSeconds
        {
            get { return (bool)GetValue(_ShowPtOneSeconds); }
            set { SetValue(_ShowPtOneSeconds, value); }
        }
        #region Dependency properties

        /// <summary>
        /// Both limits default to a zero TimeSpan, so until MaxValue is set every positive
        /// InitialValue is clamped to zero; neither limit has a change callback, so changing them
        /// later does not re-clamp an InitialValue already set.
        /// </summary>
        public static readonly DependencyProperty _MaxValue = DependencyProperty.Register("MaxValue", typeof(TimeSpan), typeof(TimeEntryControl), new PropertyMetadata(new TimeSpan(0)));
        public static readonly DependencyProperty _MinValue = DependencyProperty.Register("MinValue", typeof(TimeSpan), typeof(TimeEntryControl), new PropertyMetadata(new TimeSpan(0)));
        public static readonly DependencyProperty _AllowDays = DependencyProperty.Register("AllowDays", typeof(bool), typeof(TimeEntryControl), new PropertyMetadata(true));
        public static readonly DependencyProperty _ShowPtOneSeconds = DependencyProperty.Register("ShowPtOneSeconds", typeof(bool), typeof(TimeEntryControl), new PropertyMetadata(true));

        public static readonly DependencyProperty InitialValueProperty = DependencyProperty.Register("InitialValue", typeof(TimeSpan), typeof(TimeEntryControl), new FrameworkPropertyMetadata(default(TimeSpan), InitialValuePropertyChangedCallback, InitialValueCoerce));
        public TimeSpan InitialValue
        {
            get { return (TimeSpan)GetValue(InitialValueProperty); }
            set { SetValue(InitialValueProperty, value); }
        }

        private static void InitialValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            TimeEntryControl tec = (TimeEntryControl)dependencyObject;

            // args.NewValue is already the result of InitialValueCoerce, so currentValue receives
            // the clamped value.
            dependencyObject.CoerceValue(_MinValue);
            dependencyObject.CoerceValue(_MaxValue);

            // Now that ranges are valid, take the new value and translate it into the
            // local currentValue property.
            tec.currentValue = (TimeSpan)args.NewValue;
        }

        private static object InitialValueCoerce(DependencyObject dependencyObject, object value)
        {
            TimeEntryControl tec = (TimeEntryControl)dependencyObject;

            // Coerce the InitialValue to be between MinValue and MaxValue
            TimeSpan sp = (TimeSpan)(value);
            // A value below MinValue is raised to MinValue unless it equals
            // MemoryTool.MSecScanRate while ShowPtOneSeconds is true. Example: with MinValue 1 s
            // and MaxValue 1 h, 2 h becomes 1 h, and a value under 1 s other than MSecScanRate
            // becomes 1 s.
            if (sp < tec.MinValue)
                if (!((sp == MemoryTool.MSecScanRate) && (tec.ShowPtOneSeconds)))
                    sp = tec.MinValue;
            // The upper clamp runs after the lower one, so if MinValue exceeds MaxValue the result
            // is MaxValue.
            if (sp > tec.MaxValue)
                sp=tec.MaxValue;
            return sp;
        }

        public static readonly DependencyProperty NewValueProperty = DependencyProperty.Register("NewValue", typeof(TimeSpan), typeof(TimeEntryControl), new FrameworkPropertyMetadata(default(TimeSpan)));
        public TimeSpan NewValue
        {
            get { return (TimeSpan)GetValue(NewValueProperty); }
            set { SetValue(NewValueProperty, value); }
        }
        #endregion

        private TimeSpan _currentValue;
        public TimeSpan currentValue
        {
            get { return _currentValue; }
            set { SetValue(ref _currentValue, value); }
        }

        #region Reset to InitialValue
        /// <summary>
        /// Assigns InitialValue to currentValue directly, then calls UpdateTarget so each child
        /// re-reads its source; the combo box and spinner are checked for multi-bindings and the
        /// check box for a single binding, and any missing one is skipped.
        /// </summary>
        public void ResetToInitialValue()
        {
            currentValue = InitialValue;
            BindingExpressionBase be = BindingOperations.GetMultiBindingExpression(this.TimeScaleComboBox, ComboBox.SelectedValueProperty);
            if (be != null)
                be.UpdateTarget();
            be = BindingOperations.GetMultiBindingExpression(this.DigitsUpDown, Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty);
            if (be != null)
                be.UpdateTarget();
            be = ZeroPtOneSeconds.GetBindingExpression(CheckBox.IsCheckedProperty);
            if (be != null)
                be.UpdateTarget();
        }
        #endregion
        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            // Goes straight to MaxValue without coercion, so MinValue and the MSecScanRate
            // exception are not consulted.
            this.currentValue = this.MaxValue;
        }

        private void root_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsKeyboardFocused is true only when the control itself, not a child, holds focus, so
            // focus landing on an inner element does not trigger the move.
            if (this.IsKeyboardFocused == true)
            {
                // This causes focus to go to a different control within the IntegerUpDown box,
                // preventing it's display issues.
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                this.MoveFocus(request);
            }
     
        }
    }
}
