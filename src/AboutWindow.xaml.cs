/*
 * Modal information window: its button closes it, and both its link button and clickable text open
 * the website through MainWindow.OpenWebsite.
 */
using System.Windows;
using System.Windows.Input;

namespace FileComparerPro;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OpenSite_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.OpenWebsite();
    }

    private void Site_Click(object sender, MouseButtonEventArgs e)
    {
        MainWindow.OpenWebsite();
    }
}
