/*
 * Picks the WPF data template for an item: a FinalReportRecording gets the final-report template,
 * and anything else, null included, gets the tab-item template.
 */
namespace MemToolApp
{
    using MemToolApp.Model;
    using System.Windows;
    using System.Windows.Controls;

    public class DeviceTypeSelector : DataTemplateSelector
    {
        public DataTemplate TabItemTemplate { get; set; }
        public DataTemplate FinalReportRecordingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is MemToolApp.Model.FinalReportRecording)
                return FinalReportRecordingTemplate;

            return TabItemTemplate;
        }
    }
}
