// Stand-in for SciChart (a commercial WPF chart library no registry serves): the XAML schema of its element
// types, and placeholders for the namespaces that MemToolApp names in usings and takes no type from.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Model.DataSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Data.Model")]

namespace SciChart.Core.Framework { internal static class NamespacePlaceholder { } }
namespace SciChart.Core.Model { internal static class NamespacePlaceholder { } }
namespace SciChart.Core.Extensions { internal static class NamespacePlaceholder { } }
namespace SciChart.Core.Events { internal static class NamespacePlaceholder { } }
namespace SciChart.Charting.Visuals.Events { internal static class NamespacePlaceholder { } }
namespace SciChart.Charting.Modifiers { internal static class NamespacePlaceholder { } }
namespace SciChart.Charting.ViewportManagers { internal static class NamespacePlaceholder { } }
namespace SciChart.Charting.Numerics.TickProviders { internal static class NamespacePlaceholder { } }
namespace SciChart.Charting.Common.Extensions { internal static class NamespacePlaceholder { } }
