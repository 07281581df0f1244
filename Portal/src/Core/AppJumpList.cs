/*
 * The taskbar jump list: the user tasks the page adds (createUserTask), each launching this
 * program with its URL as the deep link argument. The tasks are sent to the shell while the
 * service runs, on the app's dispatcher once the app exists.
 */
using Microsoft.Extensions.Logging;

namespace Portal.Core;

public class AppJumpList : IHostedUiService
{
    private readonly ILogger<AppJumpList> _logger;
    private readonly List<(string Title, Uri Url)> _userTasks = [];
    private bool _started;

    public AppJumpList(ILogger<AppJumpList> logger)
    {
        _logger = logger;
    }

    public void Start()
    {
        _started = true;
        Apply();
    }

    public void Stop()
    {
        _started = false;
    }

    public void AddUserTask(string title, Uri url)
    {
        lock (_userTasks)
        {
            _ = _userTasks.RemoveAll(t => t.Title == title);
            _userTasks.Add((title, url));
        }
        if (_started)
        {
            Apply();
        }
    }

    private void Apply()
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            ApplyJumpList();
        }
        else
        {
            _ = dispatcher.InvokeAsync(ApplyJumpList);
        }
    }

    private void ApplyJumpList()
    {
        try
        {
            var exe = Environment.ProcessPath;
            var jumpList = new System.Windows.Shell.JumpList();
            lock (_userTasks)
            {
                foreach (var (title, url) in _userTasks)
                {
                    jumpList.JumpItems.Add(new System.Windows.Shell.JumpTask
                    {
                        Title = title,
                        Arguments = url.AbsoluteUri,
                        ApplicationPath = exe,
                        IconResourcePath = exe
                    });
                }
            }
            jumpList.Apply();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update the jump list");
        }
    }
}
