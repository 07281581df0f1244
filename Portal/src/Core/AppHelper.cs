/*
 * Extension helpers for WPF thread marshalling, fire-and-forget error handling, opening links
 * through the shell, and deciding whether a URL belongs to the same host as a source URI. The
 * RunInUiThread variants run the action inline when the caller already owns the dispatcher;
 * otherwise they hand it to the dispatcher and either wait for it or await it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

using Control = System.Windows.Controls.Control;

namespace Portal.Core {
  public static class AppHelper {
    /// <summary>
    /// Running inline on the dispatcher thread means the action has finished before the returned
    /// task completes, instead of being queued behind pending dispatcher work.
    /// </summary>
    public static async Task RunInUiThreadAsync(this App app, Action action) {
      ArgumentNullException.ThrowIfNull(app);
      ArgumentNullException.ThrowIfNull(action);

      if(app.Dispatcher.CheckAccess())
        action();
      else
        await app.Dispatcher.InvokeAsync(action);
    }

    public static void RunInUiThread(this App app, Action action) {
      ArgumentNullException.ThrowIfNull(app);
      ArgumentNullException.ThrowIfNull(action);

      if(app.Dispatcher.CheckAccess())
        action();
      else
        app.Dispatcher.Invoke(action);
    }

    public static async Task RunInUiThreadAsync(this Control control, Action action) {
      ArgumentNullException.ThrowIfNull(control);
      ArgumentNullException.ThrowIfNull(action);

      if(control.Dispatcher.CheckAccess())
        action();
      else
        await control.Dispatcher.InvokeAsync(action);
    }

    /// <summary>
    /// Async void lets callers attach it without awaiting. Because of ConfigureAwait(false), handle
    /// may run on a thread-pool thread, so it must not touch UI objects.
    /// </summary>
    public static async void Catch(this Task task, Action<Exception> handle) {
      ArgumentNullException.ThrowIfNull(task);
      ArgumentNullException.ThrowIfNull(handle);

      try {
        await task.ConfigureAwait(false);
      } catch(Exception ex) {
        handle(ex);
      }
    }

    public static async void CatchInUiThread(this Task task, Control control, Action<Exception> handle) {
      ArgumentNullException.ThrowIfNull(task);
      ArgumentNullException.ThrowIfNull(control);
      ArgumentNullException.ThrowIfNull(handle);

      try {
        await task.ConfigureAwait(false);
      } catch(Exception ex) {
        // Marshals the handler back to the control's dispatcher, which is what sets this variant
        // apart from Catch.
        await control.RunInUiThreadAsync(() => handle(ex));
      }
    }

    public static void RunInUiThread(this Control control, Action action) {
      ArgumentNullException.ThrowIfNull(control);
      ArgumentNullException.ThrowIfNull(action);

      if(control.Dispatcher.CheckAccess())
        action();
      else
        control.Dispatcher.Invoke(action);
    }

    public static void RunAfterEventHandlerIsCompleted(SendOrPostCallback callback, object? state = null) {
      ArgumentNullException.ThrowIfNull(callback);

      var sc = SynchronizationContext.Current;
      if(sc is null)
        throw new Exception("This method should be called from the UI thread");

      // Post queues the callback rather than running it, so it executes only after the current
      // event handler returns to the message loop.
      sc.Post(callback, state);
    }

    public static void OpenLink(this Uri link) {
      OpenLink(link.ToString());
    }

    /// <summary>
    /// Empty links are ignored, and any failure to start the shell process is swallowed, so the
    /// caller gets no signal.
    /// </summary>
    public static void OpenLink(string link) {
      try {
        if(string.IsNullOrEmpty(link))
          return;
        var info = new ProcessStartInfo { FileName = link, UseShellExecute = true };
        Process.Start(info);
      }
      catch(Exception) {
      }
    }

    public static bool IsSameHost(this Uri source, string? link) {
      ArgumentNullException.ThrowIfNull(source);

      if(string.IsNullOrEmpty(link)) return false;

      if(!Uri.TryCreate(link, UriKind.RelativeOrAbsolute, out var parsed))
        return false;

      if(!parsed.IsAbsoluteUri)
        return true;

      if(parsed.Scheme == "ddportal")
        return true;

      return string.Equals(parsed.Host, source.Host, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsSameHost(this Uri source, Uri? uri) {
      ArgumentNullException.ThrowIfNull(source);

      if(uri is null) return false;

      if(!uri.IsAbsoluteUri) // It's a relative URL, for example: /index.html
        return true;

      if(uri.Scheme == "ddportal")
        return true;

      return string.Equals(uri.Host, source.Host, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAbsoluteUri([NotNullWhen(true)] this String? url, [NotNullWhen(true)] out Uri? uri) {
      if(string.IsNullOrEmpty(url)) {
        uri = null;
        return false;
      }
      return Uri.TryCreate(url, UriKind.Absolute, out uri);
    }
  }
}
