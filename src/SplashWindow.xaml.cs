/*
 * Startup splash window that App shows, then closes once the main window is visible.
 */
using System.Windows;

namespace FileComparerPro;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }
}
