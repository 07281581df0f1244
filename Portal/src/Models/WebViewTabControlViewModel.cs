/*
 * View model of the tab control: the open tabs and the active one. A tab that is activated
 * becomes the active tab, and any change to a tab is passed on through TabPropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Portal.Models;

public class WebViewTabControlViewModel : INotifyPropertyChanged
{
    private WebViewTabViewModel _activeTab;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler<WebViewTabViewModel>? TabPropertyChanged;

    public WebViewTabControlViewModel(bool techMode, WebViewTabViewModel mainTab)
    {
        TechMode = techMode;
        _activeTab = mainTab;

        Tabs = [];
        Tabs.CollectionChanged += Tabs_CollectionChanged;
    }

    public bool TechMode { get; }

    public ObservableCollection<WebViewTabViewModel> Tabs { get; }

    public WebViewTabViewModel ActiveTab
    {
        get => _activeTab;
        set
        {
            if (_activeTab == value) return;

            _activeTab = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveTab)));
        }
    }

    public void Remove(WebViewTabViewModel tab)
    {
        Tabs.Remove(tab);
    }

    private void Tabs_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (WebViewTabViewModel tab in e.OldItems ?? Array.Empty<WebViewTabViewModel>())
        {
            tab.PropertyChanged -= Tab_PropertyChanged;
        }

        foreach (WebViewTabViewModel tab in e.NewItems ?? Array.Empty<WebViewTabViewModel>())
        {
            tab.PropertyChanged += Tab_PropertyChanged;
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tabs)));
    }

    private void Tab_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not WebViewTabViewModel tab) return;

        if (e.PropertyName == nameof(WebViewTabViewModel.LastActivatedAt))
        {
            ActiveTab = tab;
        }

        TabPropertyChanged?.Invoke(this, tab);
    }
}
