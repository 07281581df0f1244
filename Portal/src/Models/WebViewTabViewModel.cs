/*
 * View model of one browser tab: its id, title, address, icon and when it was last activated,
 * with the commands that close it or close every other tab.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Portal.Views;

namespace Portal.Models;

public class WebViewTabViewModel : INotifyPropertyChanged
{
    private string? _title;
    private Uri _webViewSource;
    private Uri? _icon;
    private DateTime? _lastActivatedAt;

    public event PropertyChangedEventHandler? PropertyChanged;

    public WebViewTabViewModel(int id, Action<int> closeTab, Action<int> closeOtherTabs, Uri source, Uri icon, string? title,
        DateTime? lastActive)
    {
        Id = id;
        _webViewSource = source;
        _icon = icon;
        _title = title;
        _lastActivatedAt = lastActive;

        CloseCommand = new TabCommand(() => closeTab(Id));
        CloseOtherTabsCommand = new TabCommand(() => closeOtherTabs(Id));
    }

    public int Id { get; }

    public bool IsMainTab => Id == WebViewTracker.MainTabId;

    public ICommand CloseCommand { get; }
    public ICommand CloseOtherTabsCommand { get; }

    public string? Title
    {
        get => _title;
        set => SetField(ref _title, value);
    }

    public Uri WebViewSource
    {
        get => _webViewSource;
        set => SetField(ref _webViewSource, value);
    }

    public Uri? Icon
    {
        get => _icon;
        set => SetField(ref _icon, value);
    }

    public DateTime? LastActivatedAt
    {
        get => _lastActivatedAt;
        private set => SetField(ref _lastActivatedAt, value);
    }

    /// <summary>
    /// Stamps the tab as the one in use now; the tab control makes it its active tab.
    /// </summary>
    public void Activate()
    {
        LastActivatedAt = DateTime.UtcNow;
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private sealed class TabCommand(Action execute) : ICommand
    {
        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => execute();
    }
}
