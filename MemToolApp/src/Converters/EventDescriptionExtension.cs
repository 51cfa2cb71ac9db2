/*
 * Translates three fixed English event names into localized text from the Main resources and back
 * again, leaving any other string unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Markup;

namespace MemToolApp.Converters
{
    #region Extension Classes

    public class EventDescriptionExtension : ValueConverterBase
    {
        private static EventDescriptionExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new EventDescriptionExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = GetString(value);

            // Only exact, case-sensitive matches are replaced; for example "Recording Started"
            // becomes the Event_StartRecording text, while "recording started" passes through as
            // is.
            switch (str)
            {
                case "Power Interruption":
                    str = Resx.Main.Event_PowerInterrupt;
                    break;
                 
                case "Recording Started":
                    str = Resx.Main.Event_StartRecording;
                    break;

                case "Recording Stopped":
                    str = Resx.Main.Event_StopRecording;
                    break;
            }

            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = GetString(value);

            // The checks run in order, so if two resource strings were identical the first
            // matching branch would decide the English name; unmatched text is returned untouched.
            if (str == Resx.Main.Event_PowerInterrupt)
            {
                str = "Power Interruption";
            }
            else if (str == Resx.Main.Event_StartRecording)
            {
                str = "Recording Started";
            }
            else if (str == Resx.Main.Event_StopRecording)
            {
                str = "Recording Stopped";
            }

            return str;
        }
    }

    #endregion
}
