using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Xceed.Wpf.Toolkit;
using Fenrivel.Mvvm;
using MemToolApp.Model;

namespace MemToolApp.View
{
    /// <summary>
    /// Изобразить выбранную запись или весь список
    /// </summary>
    public partial class Recording2Selector : ObservableUserControl
    {

        public Recording2Selector()
        {
            // Loads the XAML and assigns named elements such as DropDownBtn, so it must run before
            // any handler uses them.
            InitializeComponent();
        }

        #region обработчики событий
        /// <summary>
        /// Closes the drop-down as soon as the selection changes.
        /// </summary>
        private void RecordingsLB_CloseSelector(object sender, SelectionChangedEventArgs e)
        {
            DropDownBtn.IsOpen = false;
        }

        /// <summary>
        /// Also closes on mouse release, because clicking the already selected item raises no
        /// selection change.
        /// </summary>
        private void RecordingsLB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DropDownBtn.IsOpen = false;
        }
        #endregion
    }
}
