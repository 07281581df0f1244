/*
 * Hosts the WPF application: the constructor takes a service provider and reads AppConfiguration
 * from it, startup applies the branded theme and then resolves and shows MainWindow from the
 * container, and when the Windows session ends it tells that window to exit before shutting down.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Branding;
using System;
using System.Windows;

namespace Portal;

public partial class App : Application
{
    private readonly IServiceProvider _serviceProvider;
    private readonly AppConfiguration _configuration;
    private MainWindow? _mainWindow;

    public App(IServiceProvider serviceProvider = default!)
    {
        // The default lets the constructor be called without arguments, but a null provider still
        // fails here, so the container must supply one.
        _serviceProvider = serviceProvider ?? throw new ArgumentException(nameof(serviceProvider));

        _configuration = _serviceProvider.GetRequiredService<IOptions<AppConfiguration>>().Value;
        // MainWindow only really closes once its exit flag is set, so until then the app keeps
        // running with the window hidden.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        SessionEnding += App_SessionEnding;
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        BrandingHelper.ChangeTheme(this, _configuration);
        _mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
        // With auto-start, the first show does not take focus.
        if (_configuration.IsAutoStart)
        {
            _mainWindow.ShowActivated = false;
        }
        _mainWindow.Show();
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
    }

    private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
    {
        // Exit sets MainWindow's closing flag so its OnClosing does not turn the close into a
        // hide.
        _mainWindow?.Exit();
        Shutdown();
    }
}
