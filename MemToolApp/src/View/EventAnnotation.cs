/*
 * Builds a chart marker for one event as a horizontal panel holding an orientation image and a
 * black-bordered text label. Every binding names the event itself as its Source, so the marker
 * does not depend on the annotation's DataContext. The label's text depends on the event type, and
 * its background comes from a resource key picked by BrushKey. Nothing is held beyond the event
 * kept in MtEvent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Lorvarix.MemoryToolLib;
using MemToolApp.Converters;
using SciChart.Charting.Visuals.Annotations;

namespace MemToolApp.View
{
    /// <summary>
    /// Marker of one recording event on a plot: the leader image for the event's orientation and a
    /// label with its description, filled with the brush of its event type.
    /// </summary>
    public class EventAnnotation : CustomAnnotation
    {
        /// <summary>
        /// The event must not be null, because its Type is read directly while the marker is built.
        /// </summary>
        public EventAnnotation(MemoryToolEvent mtEvent)
        {
            MtEvent = mtEvent;

            var leader = new Image();
            // The converter turns the event's Orientation into an image source, so each
            // orientation gets its own leader image.
            leader.SetBinding(Image.SourceProperty, new Binding("Orientation") { Source = mtEvent, Converter = new OrientationToImageSourceExtension() });

            // The 2-unit left and right margins keep the text clear of the border.
            var text = new TextBlock() { Margin = new Thickness(2, 0, 2, 0) };
            // Gradient markers show their gradient; every other event shows its description.
            if (mtEvent.Type == MemoryToolEvent.EventType.PressureGradient)
                text.SetBinding(TextBlock.TextProperty, new Binding("PressureGradient") { Source = mtEvent, Converter = new ScreenPressureGradientWithUnitsExtension() });
            else if (mtEvent.Type == MemoryToolEvent.EventType.TemperatureGradient)
                text.SetBinding(TextBlock.TextProperty, new Binding("TemperatureGradient") { Source = mtEvent, Converter = new ScreenTemperatureGradientWithUnitsExtension() });
            else
                text.SetBinding(TextBlock.TextProperty, new Binding("Description") { Source = mtEvent, Converter = new EventDescriptionExtension() });

            // The label is made before its background is set; it then wraps the text chosen above.
            var label = new Border() { BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), Child = text };
            // A dynamic reference, so the screen/export brush swap in PTPlotBase.SaveImageFile
            // reaches markers already drawn.
            label.SetResourceReference(Border.BackgroundProperty, BrushKey(mtEvent.Type));

            var panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(leader);
            panel.Children.Add(label);
            // The leader is added first, so the image sits to the left of the label.
            Content = panel;
        }

        /// <summary>
        /// The event this marker was built from; it is set only by the constructor.
        /// </summary>
        public MemoryToolEvent MtEvent { get; private set; }

        /// <summary>
        /// Several types share one key: JobStart and AboveThreshold both give
        /// "StartRecordingEventBrush". Any type not listed, such as a note, falls back to
        /// "NoteEventBrush".
        /// </summary>
        private static string BrushKey(MemoryToolEvent.EventType type)
        {
            switch (type)
            {
                case MemoryToolEvent.EventType.Depth: return "DepthEventBrush";
                case MemoryToolEvent.EventType.StartRecording:
                case MemoryToolEvent.EventType.JobStart:
                case MemoryToolEvent.EventType.AboveThreshold: return "StartRecordingEventBrush";
                case MemoryToolEvent.EventType.StopRecording:
                case MemoryToolEvent.EventType.JobEnd:
                case MemoryToolEvent.EventType.BelowThreshold: return "StopRecordingEventBrush";
                case MemoryToolEvent.EventType.PowerInterrupt: return "PowerEventBrush";
                case MemoryToolEvent.EventType.PressureGradient: return "PressureGradientEventBrush";
                case MemoryToolEvent.EventType.TemperatureGradient: return "TemperatureGradientEventBrush";
                default: return "NoteEventBrush";
            }
        }
    }
}
