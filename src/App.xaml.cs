/*
 * Shows the splash window, waits 1.4 seconds, then shows the main window and registers it as the
 * application's main window. The splash is closed only after that, so a window is open the whole
 * time.
 */
using System.Windows;
using System.Threading.Tasks;

namespace FileComparerPro;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var splash = new SplashWindow();
        splash.Show();

        await Task.Delay(1400);

        var main = new MainWindow();
        MainWindow = main;
        main.Show();

        splash.Close();
    }
}
