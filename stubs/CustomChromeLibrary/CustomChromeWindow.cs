// Stand-in for CustomChromeLibrary (a window-chrome library no registry serves): the program's windows derive
// from CustomChromeWindow and put a CloseButton in their own title bars. Both are the plain WPF window and
// button; the program's own Click handlers close the windows.
using System.Windows;
using System.Windows.Controls;

namespace CustomChromeLibrary
{
    public class CustomChromeWindow : Window
    {
    }

    public class CloseButton : Button
    {
    }
}
