/*
 * Tabs: the tab control's view model following its tabs, and the session of tabs that
 * AppUserSettingsService saves for AppInitializer to read back.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Portal.Core.UserSettings;
using Portal.Models;
using Portal.Views;

namespace Portal.Tests;

public class TabsTests
{
    // The main tab and a second tab, each closed through the control as WebViewTabControlHelper does
    private static (WebViewTabControlViewModel Control, WebViewTabViewModel Other) CreateTabs()
    {
        WebViewTabControlViewModel? control = null;
        WebViewTabViewModel Tab(int id, string url) => new(id, closeId => control!.Remove(control.Tabs.Single(t => t.Id == closeId)),
            _ => { }, new Uri(url), new Uri("file:///tab_black.png"), "Tab " + id, null);

        var main = Tab(WebViewTracker.MainTabId, "https://portal.example.com/");
        var other = Tab(WebViewTracker.MainTabId + 1, "https://portal.example.com/tickets");
        control = new WebViewTabControlViewModel(false, main);
        control.Tabs.Add(main);
        control.Tabs.Add(other);
        return (control, other);
    }

    [Fact]
    public async Task SessionIsSavedOnlyAfterATabChange()
    {
        var config = TestConfiguration.Create(techMode: true);
        var file = config.Paths.UserSettingsFile;
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.Delete(file);
        var service = new AppUserSettingsService(Options.Create(config), NullLogger<AppUserSettingsService>.Instance);
        var (control, other) = CreateTabs();
        service.Track(control);

        await service.StopAsync(CancellationToken.None);
        Assert.False(File.Exists(file));

        other.Activate();
        await service.StopAsync(CancellationToken.None);

        var tabs = JsonSerializer.Deserialize<AppUserSettings>(File.ReadAllText(file))!.Session.Tabs;
        Assert.Equal([("https://portal.example.com/", "Tab 1", true, null), ("https://portal.example.com/tickets", "Tab 2", null, other.LastActivatedAt)],
            tabs.Select(t => (t.Url, t.Title, t.IsMainTab, t.LastActive)));
    }

    [Fact]
    public void ActivatingATabMakesItTheActiveTab()
    {
        var (control, other) = CreateTabs();
        var changed = new List<string?>();
        control.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        other.Activate();

        Assert.Same(other, control.ActiveTab);
        Assert.Equal([nameof(WebViewTabControlViewModel.ActiveTab)], changed);
    }
}
