// Stand-in for the Xceed Extended WPF Toolkit (a WPF control library no registry serves here): the date/time
// picker, numeric spinners, colour picker, drop-down button and child window that MemToolApp uses. They are
// plain controls that keep what is set on them: a picker or spinner is a text box for its Value, which binds
// two-way by default and raises ValueChanged; a colour picker is a list of its standard colours for its
// SelectedColor; a drop-down button opens its content in a popup; a child window
// is shown by Show and hidden by Close.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>The look: a text box that shows and edits Value.</summary>
        protected UpDownBase()
        {
            FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(TextBox));
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            Template = new ControlTemplate(GetType()) { VisualTree = textBox };
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum { get; set; }
        public T Maximum { get; set; }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            if (control.ValueChanged != null)
                control.ValueChanged(control, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
        }
    }

    public enum WindowStartupLocation
    {
        Center
    }

    /// <summary>The panel that child windows are shown on.</summary>
    public class WindowContainer : Canvas
    {
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : UpDownBase<DateTime?>
    {
    }

    public class IntegerUpDown : UpDownBase<int?>
    {
    }

    public class DoubleUpDown : UpDownBase<double?>
    {
    }

    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; private set; }
        public string Name { get; private set; }
    }

    public class ColorPicker : Control
    {
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectedColorChanged),
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ColorPicker)d).RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent))));

        /// <summary>The standard colours start with black and white, as the program's settings page removes the first.</summary>
        public ColorPicker()
        {
            StandardColors = new ObservableCollection<ColorItem> { new ColorItem(Colors.Black, "Black"), new ColorItem(Colors.White, "White") };
            // The look: a list of the standard colours by name, whose choice is SelectedColor.
            FrameworkElementFactory list = new FrameworkElementFactory(typeof(ComboBox));
            list.SetValue(ItemsControl.ItemsSourceProperty, StandardColors);
            list.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(ColorItem.Name));
            list.SetValue(Selector.SelectedValuePathProperty, nameof(ColorItem.Color));
            list.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(SelectedColor)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            Template = new ControlTemplate(typeof(ColorPicker)) { VisualTree = list };
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public ObservableCollection<ColorItem> StandardColors { get; private set; }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
    }

    /// <summary>Shows its content; a click on it opens or closes DropDownContent in a popup below it.</summary>
    public class DropDownButton : ContentControl
    {
        private readonly Popup _Popup;

        public DropDownButton()
        {
            _Popup = new Popup { PlacementTarget = this };
            AddLogicalChild(_Popup);
        }

        public object DropDownContent
        {
            get { return _Popup.Child; }
            set { _Popup.Child = (UIElement)value; }
        }

        public bool IsOpen
        {
            get { return _Popup.IsOpen; }
            set { _Popup.IsOpen = value; }
        }

        /// <summary>The popup is a logical child, so that its content sees this button's DataContext.</summary>
        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { _Popup, Content }.Where(child => child != null).GetEnumerator(); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_Popup.Child == null || !_Popup.Child.IsMouseOver)
                IsOpen = !IsOpen;
        }
    }

    /// <summary>A window drawn inside a WindowContainer: hidden until Show, hidden again by Close.</summary>
    public class ChildWindow : ContentControl
    {
        public ChildWindow()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsModal { get; set; }
        public Primitives.WindowStartupLocation WindowStartupLocation { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
