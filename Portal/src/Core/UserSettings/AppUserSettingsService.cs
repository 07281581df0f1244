/*
 * Saves the tab control's open tabs as JSON into the user settings file, but only when something
 * changed. Track must be called first; it keeps the view model and subscribes to its events, which
 * set one dirty flag. The scheduled ProcessAsync and the FlushAsync run on stop both call
 * SaveSettingsAsync. That method clears the flag, copies the tabs into the configured settings
 * object and writes it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core.Utils;
using Portal.Models;

namespace Portal.Core.UserSettings;

/// <summary>
/// Saves <see cref="AppUserSettings"/> to a separate file every 20 s, but only
/// when the tab control raised a property-changed event since the last save.
/// </summary>
public class AppUserSettingsService : ScheduleService
{
    private const int CheckIntervalMs = 20000;

    private readonly AppConfiguration _config;
    private readonly ILogger<AppUserSettingsService> _logger;
    private readonly JsonSerializerOptions _serializerOptions;

    private WebViewTabControlViewModel _tabControl;
    private bool _hasTabChanges;

    public AppUserSettingsService(
        IOptions<AppConfiguration> options,
        ILogger<AppUserSettingsService> logger) : base(CheckIntervalMs)
    {
        _config = options.Value;
        _logger = logger;

        // WhenWritingDefault drops null and default values, so an unset timestamp and the null
        // IsMainTab of ordinary tabs are left out of the file.
        _serializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
            WriteIndented = false,
        };
    }

    public void Track(WebViewTabControlViewModel tabControl)
    {
        _tabControl = tabControl;
        tabControl.PropertyChanged += TabControl_PropertyChanged;
        tabControl.TabPropertyChanged += TabControl_TabPropertyChanged;
    }

    private void TabControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_hasTabChanges)
            return;
        // Only changes to the tab list or the active tab count; other property changes on the
        // control don't trigger a save.
        if (e.PropertyName == nameof(WebViewTabControlViewModel.Tabs)
            || e.PropertyName == nameof(WebViewTabControlViewModel.ActiveTab))
            _hasTabChanges = true;
    }

    private void TabControl_TabPropertyChanged(object sender, WebViewTabViewModel e)
    {
        if (_hasTabChanges)
            return;
        _hasTabChanges = true;
    }

    protected override Task ProcessAsync()
    {
        return SaveSettingsAsync();
    }

    protected override Task FlushAsync()
    {
        return SaveSettingsAsync();
    }

    private async Task SaveSettingsAsync()
    {
        if (!_hasTabChanges)
            return;

        // Cleared before the tabs are copied, so an event raised during the save sets the flag
        // again and is picked up by the next run.
        _hasTabChanges = false;

        var tabs = _tabControl;
        if (tabs == null)
            return;

        try
        {
            var settings = _config.UserSettings;

            settings.Session ??= new UserSession();
            settings.Session.Timestamp = DateTime.UtcNow;
            // Each tab is mapped to TabData; the main tab gets IsMainTab true and the others null,
            // so only the main tab writes that field.
            settings.Session.Tabs = [.. tabs.Tabs.Select(t => new TabData
            {
                Title = t.Title,
                Url = t.WebViewSource.ToString(),
                LastActive = t.LastActivatedAt,
                IsMainTab = t.IsMainTab ? true : null,
            })];

            await using var sw = new StreamWriter(_config.Paths.UserSettingsFile);
            await sw.WriteAsync(JsonSerializer.Serialize(settings, _serializerOptions));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save user session");
        }
    }
}
