/*
 * Turns a System.Drawing bitmap, a byte array of encoded image data, a path string or a Uri into a
 * WPF BitmapImage for one-way bindings. Each class is both a markup extension and a converter:
 * ProvideValue hands out one shared instance per class, and Convert builds the image. Bitmaps are
 * re-encoded as PNG in memory, while byte arrays are decoded as they are. Paths and URIs are read
 * from disk only when the file exists, and null or missing input gives null.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Globalization;
using System.Windows.Markup;
using System.Drawing;
using System.Drawing.Imaging;

namespace MemToolApp.Converters
{
    #region Extension Classes


    public class BitmapToImageExtension : ValueConverterBase
    {
        /// <summary>
        /// Shared instance, created on the first ProvideValue call and returned by every later
        /// call, so all XAML uses of this extension share one converter.
        /// </summary>
        private static BitmapToImageExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new BitmapToImageExtension();
            }
            return _converter;
        }

        /// <summary>
        /// The value is cast directly to System.Drawing.Bitmap, so a non-null value of any other
        /// type throws InvalidCastException instead of returning null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            MemoryStream memoryStream = new MemoryStream();

            ((System.Drawing.Bitmap)value).Save(memoryStream, ImageFormat.Png);

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // Saving leaves the stream position at the end of the PNG data; without rewinding, the
            // image would start reading at the end and find nothing to decode.
            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            bitmapImage.StreamSource = memoryStream;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding engine there is no converted value, so the bound source
            // is left unchanged.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ByteArrayToImageExtension : ValueConverterBase
    {
        private static ByteArrayToImageExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ByteArrayToImageExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a byte array, including null, yields a null image.
            byte[] bytes = value as byte[];
            BitmapImage bitmapImage = null;

            if (bytes != null)
            {
                // A stream built over an existing array starts at position zero, so no rewind is
                // needed, unlike in the bitmap case.
                MemoryStream memoryStream = new MemoryStream(bytes);
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class PathToImageConverter : ValueConverterBase
    {
        private static PathToImageConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new PathToImageConverter();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            object obj = null;

            // Null, empty or non-string values return before the file system is touched.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (File.Exists(path))
            {
                BitmapImage bitmapImage = new BitmapImage();
                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(path))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
                    // OnLoad makes EndInit decode the whole file at once, which lets the using
                    // block close the file right afterwards; without it the image would be read
                    // later from a closed stream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
                obj = bitmapImage;
            }
            return obj;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class UriToImageConverter : ValueConverterBase
    {
        private static UriToImageConverter _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new UriToImageConverter();
            }
            return _converter;
        }
       
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Uri path = value as Uri;
            object obj = null;

            if (path == null)
            {
                return null;
            }

            // LocalPath gives the file system path of a file URI; the existence check and load
            // then match the path converter.
            if (File.Exists(path.LocalPath))
            {
                BitmapImage bitmapImage = new BitmapImage();
                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(path.LocalPath))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
                obj = bitmapImage;
            }
            return obj;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
    #endregion
}
