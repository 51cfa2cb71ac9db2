// Stand-in for Infralution.Localization.Wpf (a WPF localization library no registry serves): the UI culture
// switch that 003's LanguageManager sets and its settings and windows read and listen to.
using System;
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        private static CultureInfo _uiCulture;

        /// <summary>Raised after the UI culture changed.</summary>
        public static event EventHandler UICultureChanged;

        /// <summary>
        /// The culture resources are looked up in. Setting it switches this thread and the threads started
        /// afterwards (such as the report thread), then raises UICultureChanged.
        /// </summary>
        public static CultureInfo UICulture
        {
            get { return _uiCulture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                _uiCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
