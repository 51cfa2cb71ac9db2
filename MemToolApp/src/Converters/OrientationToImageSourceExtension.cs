/*
 * Turns an integer orientation code from a binding into a WPF image by loading one of eight
 * bitmaps from the Main resource set and copying it into a BitmapSource. ProvideValue gives XAML
 * one shared converter instance. Convert does the lookup and the GDI-to-WPF copy. ConvertBack is
 * not supported. For a code outside 0 to 7, a null resource or a failed copy, Convert returns
 * Binding.DoNothing, so the target keeps its current image.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using MemToolApp.Resx;

namespace MemToolApp.Converters
{
    public class OrientationToImageSourceExtension : ValueConverterBase
    {
        /// <summary>
        /// Created on the first ProvideValue call and returned for every later XAML use, so all
        /// bindings share one converter; it holds no per-binding state.
        /// </summary>
        private static OrientationToImageSourceExtension _converter = null;

        /// <summary>
        /// GDI call that frees the handle made by Bitmap.GetHbitmap, which the managed Bitmap does
        /// not release for the caller.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new OrientationToImageSourceExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            // Unboxing needs a boxed int: null throws NullReferenceException, and a boxed long or
            // double throws InvalidCastException.
            int orientation = (int)value;
            ResourceManager rm = Main.ResourceManager;
            Bitmap bitmap = null;

            // Each code from 0 to 7 selects one of eight annotation bitmaps by resource name; for
            // example, 3 loads "BottomAnnotation" and 7 loads "TopAnnotation".
            switch (orientation) {
                case 0:
                    bitmap = (Bitmap)rm.GetObject("UpperRightAnnotation");
                    break;
                case 1:
                    bitmap = (Bitmap)rm.GetObject("RightAnnotation");
                    break;
                case 2:
                    bitmap = (Bitmap)rm.GetObject("LowerRightAnnotation");
                    break;
                case 3:
                    bitmap = (Bitmap)rm.GetObject("BottomAnnotation");
                    break;
                case 4:
                    bitmap = (Bitmap)rm.GetObject("LowerLeftAnnotation");
                    break;
                case 5:
                    bitmap = (Bitmap)rm.GetObject("LeftAnnotation");
                    break;
                case 6:
                    bitmap = (Bitmap)rm.GetObject("UpperLeftAnnotation");
                    break;
                case 7:
                    bitmap = (Bitmap)rm.GetObject("TopAnnotation");
                    break;
                // Any other code leaves bitmap null, so the image step is skipped and the bound
                // image is not updated.
                default:
                    break;
            }

            if (bitmap != null) {
                // GetHbitmap allocates a new GDI bitmap on each call, so every conversion creates
                // one handle that the finally block must delete.
                IntPtr BitmapHandle = bitmap.GetHbitmap();
                try {
                    // The pixels are copied into a managed BitmapSource, which is why the handle
                    // can be deleted right afterwards. IntPtr.Zero means no palette,
                    // Int32Rect.Empty takes the whole bitmap, and the empty size options keep its
                    // size.
                    result = Imaging.CreateBitmapSourceFromHBitmap(BitmapHandle, IntPtr.Zero,
                                Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception) {
                    // A copy failure is reported to WPF as "no change" rather than surfacing as a
                    // binding exception.
                    result = Binding.DoNothing;
                } finally {
                    // Runs on success and on failure, so the GDI handle never outlives this call.
                    DeleteObject(BitmapHandle);
                }

            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a binding that writes back through this converter gets this exception.
            throw new NotSupportedException();
        }
    }
}
