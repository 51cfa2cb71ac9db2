/*
 * Provides the shared base for report builders that lay out a report as a WPF FlowDocument sized
 * to the configured paper and track progress while doing so. Subclasses implement generation,
 * length estimation, image insertion and the default PDF name. They create the document with
 * CreateBlankDocument and advance progress by setting ElementsToGenerate and ElementsGenerated,
 * whose setters recompute PercentGenerated and, through it, IsGenerated. Abort only sets a flag
 * that WasAborted reports. AttachToCurrentThread walks a document's element tree and uses
 * reflection to rebind each element's dispatcher to the calling thread.
 */
using Fenrivel.Mvvm;
using MemToolApp.Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Globalization;

namespace MemToolApp.View
{
    public abstract class ReportGenerator : ObservableProperties
    {
        /// <summary>
        /// Null until CreateBlankDocument runs; AddContextMenu needs it set.
        /// </summary>
        public FlowDocument document;

        protected double pageWidth;
        protected double pageHeight;
        protected double pagePadding;

        protected AppConfig AppCfg;
        protected AppInfo AppInfo;

        /// <summary>
        /// Captured when the blank document is created; its reading direction decides the
        /// document's flow direction.
        /// </summary>
        protected CultureInfo currentCulture;

        protected ReportTemperatureWithUnitsExtension tempConvert;
        protected ReportTemperatureExtension tempUnitlessConvert;
        protected ReportPressureWithUnitsExtension pressureConvert;
        protected ReportPressure0Extension pressure0Convert;
        protected DurationExtension durationConvert;

        /// <summary>
        /// Set by Abort; nothing in this class clears it after construction.
        /// </summary>
        protected bool abort;

        /// <summary>
        /// WPF device-independent units per inch, used to turn paper sizes in inches into page
        /// sizes.
        /// </summary>
        protected const double PIXELS_PER_INCH = 96.0;
        /// <summary>
        /// 48 units is half an inch at 96 units per inch.
        /// </summary>
        protected const double DEFAULT_PAGE_PADDING_HALF_INCH = 48.0;

        public abstract void GenerateReport();
        public abstract int EstimateReportLength();
        public abstract void AddImages();
        public abstract string GetDefaultPdfFilename(string extension);

        public ReportGenerator()
        {
            // The initial progress values are assigned between setting and clearing
            // ForcePropertyChange. ElementsToGenerate starts at 1 because its setter ignores
            // values below 1 and it is the divisor for the percentage.
            ForcePropertyChange = true;
            AppCfg = AppConfig.Instance;
            AppInfo = AppInfo.Instance;
            tempConvert = new ReportTemperatureWithUnitsExtension();
            tempUnitlessConvert = new ReportTemperatureExtension();
            pressureConvert = new ReportPressureWithUnitsExtension();
            pressure0Convert = new ReportPressure0Extension();
            durationConvert = new DurationExtension();
            abort = false;

            IsGenerated = false;
            PercentGenerated = 0;
            ElementsToGenerate = 1;
            ElementsGenerated = 0;
            ForcePropertyChange = false;
        }

        public void Abort()
        {
            AppInfo.Log.LogTrace("ReportGenerator::Abort() called");
            abort = true;
        }

        public bool WasAborted()
        {
            return abort;
        }

        public void AddContextMenu()
        {
            // Replaces any existing context menu; both items target the document, so Copy and
            // Select All act on its content.
            document.ContextMenu = new ContextMenu();

            MenuItem item1 = new MenuItem();
            item1.Header = Resx.Main.FlowDocument_ContextMenu_Copy;
            item1.Command = ApplicationCommands.Copy;
            item1.CommandTarget = document;
            document.ContextMenu.Items.Add(item1);

            item1 = new MenuItem();
            item1.Header = Resx.Main.FlowDocument_ContextMenu_Select_All;
            item1.Command = ApplicationCommands.SelectAll;
            item1.CommandTarget = document;
            document.ContextMenu.Items.Add(item1);

            return;
        }

        /// <summary>
        /// Rebinds every reachable element of the document to the current thread's Dispatcher by
        /// writing DispatcherObject's private _dispatcher field, so a document built on one thread
        /// can be used on the calling thread. Throws InvalidOperationException when that field
        /// cannot be found.
        /// </summary>
        public static void AttachToCurrentThread(FlowDocument document)
        {
            AppInfo.Instance.Log.LogTrace("ReportGenerator::AttachToCurrentThread() Enter");
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            FieldInfo field = typeof(DispatcherObject).GetField("_dispatcher", BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null)
            {
                throw new InvalidOperationException("_dispatcher property missing on DispatcherObject");
            }
            SetDispatcher(document, field, dispatcher, FlowDocumentVisitors);
            AppInfo.Instance.Log.LogTrace("ReportGenerator::AttachToCurrentThread() Exit");
        }

        /// <summary>
        /// Each entry returns the children of one element kind, or null when the item is not of
        /// that kind. Tables are covered through row groups, columns, rows and cells, and a cell's
        /// border brush is included because a Brush is also a DispatcherObject.
        /// </summary>
        private static readonly Func<object, object>[] FlowDocumentVisitors = new Func<object, object>[]
        {
            x => x is FlowDocument ? (x as FlowDocument).Blocks : null,
            x => x is Section ? (x as Section).Blocks : null,
            x => x is BlockUIContainer ? (x as BlockUIContainer).Child : null,
            x => x is InlineUIContainer ? (x as InlineUIContainer).Child : null,
            x => x is Span ? (x as Span).Inlines : null,
            x => x is AnchoredBlock ? (x as AnchoredBlock).Blocks : null,
            x => x is Paragraph ? (x as Paragraph).Inlines : null,
            x => x is Table ? (x as Table).RowGroups : null,
            x => x is Table ? (x as Table).Columns : null,
            x => x is Table ? (x as Table).RowGroups.SelectMany(rg => rg.Rows) : null,
            x => x is Table ? (x as Table).RowGroups.SelectMany(rg => rg.Rows).SelectMany(r => r.Cells) : null,
            x => x is TableCell ? (x as TableCell).Blocks : null,
            x => x is TableCell ? (x as TableCell).BorderBrush : null,
            x => x is List ? (x as List).ListItems : null,
            x => x is ListItem ? (x as ListItem).Blocks : null,
        };

        /// <summary>
        /// Visits depth first: it rebinds the item itself, then recurses into anything the item
        /// enumerates, then into every non-null selector result. An element reached twice is left
        /// as is the second time because its field already equals the new dispatcher. Items whose
        /// field is null are never changed.
        /// </summary>
        private static void SetDispatcher(object item, FieldInfo field, object value, params Func<object, object>[] selectors)
        {
            if (item is DispatcherObject)
            {
                object fval = field.GetValue(item);
                if (fval != null && fval != value)
                    field.SetValue(item, value);
            }

            if (item is IEnumerable)
                foreach (var child in (item as IEnumerable))
                    SetDispatcher(child, field, value, selectors);

            if (selectors != null)
            {
                IEnumerable<object> children = selectors.Select(x => x(item)).Where(x => x != null);
                foreach (var child in children)
                    SetDispatcher(child, field, value, selectors);
            }
        }

        protected void CreateBlankDocument()
        {
            AppInfo.Log.LogTrace("ReportGenerator::CreateBlankDocument() Enter");

            // FindResource throws if the ApplicationFont resource is missing.
            var font = System.Windows.Application.Current.FindResource("ApplicationFont") as FontFamily;

            currentCulture = CultureInfo.CurrentCulture;

            document = new FlowDocument();

            document.FontFamily = font;
            document.FontSize = 14;
            document.Background = Brushes.White;
            document.Foreground = Brushes.Black;

            if (currentCulture.TextInfo.IsRightToLeft)
            {
                document.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                document.FlowDirection = FlowDirection.LeftToRight;
            }

            pagePadding = DEFAULT_PAGE_PADDING_HALF_INCH;
            // Paper size in inches becomes page size in units. For example, 8.5 by 11 inches gives
            // 816 by 1056, and the single column is 816 - 2 * 48 = 720 wide.
            pageWidth = AppCfg.Report.Paper.Width * PIXELS_PER_INCH;
            pageHeight = AppCfg.Report.Paper.Height * PIXELS_PER_INCH;

            document.PagePadding = new Thickness(pagePadding);
            document.PageWidth = pageWidth;
            document.MaxPageWidth = pageWidth;
            document.PageHeight = pageHeight;
            document.ColumnWidth = pageWidth - (2.0 * pagePadding);
            document.Background = Brushes.White;
            document.Foreground = Brushes.Black;

            AppInfo.Log.LogTrace("ReportGenerator::CreateBlankDocument() Exit");
        }

        private int _PercentGenerated;
        public int PercentGenerated
        {
            get { return _PercentGenerated; }
            private set
            {
                // Caps the value at 100 and rounds it down to a multiple of 5, so 47 becomes 45
                // and 103 becomes 100. IsGenerated is updated only when the stored value changes,
                // and it becomes true only at exactly 100.
                int calcValue = value > 100 ? 100 : value;
                calcValue = (calcValue / 5) * 5;
                if (SetValue(ref _PercentGenerated, calcValue))
                {
                    if (calcValue == 100)
                    {
                        IsGenerated = true;
                    }
                    else
                    {
                        IsGenerated = false;
                    }
                }
            }
        }

        private bool _IsGenerated;
        public bool IsGenerated
        {
            get { return _IsGenerated; }
            private set
            {
                SetValue(ref _IsGenerated, value);
            }
        }

        private int _ElementsToGenerate;
        public int ElementsToGenerate
        {
            get { return _ElementsToGenerate; }
            protected set
            {
                // Non-positive totals are ignored, so the percentage never divides by zero.
                if (value > 0)
                {
                    if (SetValue(ref _ElementsToGenerate, value))
                    {
                        PercentGenerated = Convert.ToInt32((Convert.ToDouble(ElementsGenerated) / Convert.ToDouble(_ElementsToGenerate)) * 100.0);
                    }
                }
            }
        }

        private int _ElementsGenerated;
        public int ElementsGenerated
        {
            get { return _ElementsGenerated; }
            protected set
            {
                // Negative counts are ignored. For example, 3 of 8 elements gives 37.5, which
                // Convert.ToInt32 rounds to 38 and PercentGenerated stores as 35.
                if (value >= 0)
                {
                    if (SetValue(ref _ElementsGenerated, value))
                    {
                        // Convert() is needed because base*50/50 doesn't work - returns 0.
                        PercentGenerated = Convert.ToInt32((Convert.ToDouble(_ElementsGenerated) / Convert.ToDouble(ElementsToGenerate)) * 100.0);
                    }
                }
            }
        }
    }
}
