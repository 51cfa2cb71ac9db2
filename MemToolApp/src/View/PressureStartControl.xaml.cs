/*
 * Code-behind for a WPF user control whose only work is loading its XAML-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

using Fenrivel.Mvvm;
using Fenrivel.Logger;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for PressureStartControl.xaml
    /// </summary>
    public partial class PressureStartControl : ObservableUserControl
    {
        public PressureStartControl()
        {
            // Builds the elements declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }



    }

}
