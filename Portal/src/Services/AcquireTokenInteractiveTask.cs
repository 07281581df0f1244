/*
 * Runs one interactive MSAL sign-in for a single request and reports the outcome to ServiceRepo.
 * The constructor arms a 15-minute cancellation, and Initialize starts ExecuteAsync once. That
 * flow opens the system browser without forcing a prompt, then submits either an
 * AcquireTokenResponse carrying the ID token or a ProcessErrorResponse built from the caught
 * exception. Whatever the outcome, the finally block hands this instance to ServiceRepo.Finished,
 * and IsBusy reports whether the flow is still running.
 */
using System.Reflection;
using System.Text.Json;
using BrideMex.Common.Extensions;
using Microsoft.Identity.Client;
using Portal.Core.Ipc;
using Portal.Services.Models.Auth;

namespace Portal.Services;

public class AcquireTokenInteractiveTask : IDisposable
{
    private readonly CancellationTokenSource _tokenSource;
    private readonly ServiceRepo _repo;
    private readonly AcquireToken _request;
    private readonly MsalClientApplication _application;

    private Task? _execute;

    public ApiRequestContext Context { get; }

    /// <summary>
    /// Before Initialize _execute is null, so the comparison is null == false and IsBusy reads
    /// false; it is true only while the started task is incomplete.
    /// </summary>
    public bool IsBusy => _execute?.IsCompleted == false;

    public AcquireTokenInteractiveTask(ServiceRepo repo, ApiRequestContext context, MsalClientApplication application, AcquireToken request)
    {
        ArgumentNullException.ThrowIfNull(repo);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(application);
        ArgumentNullException.ThrowIfNull(request);

        _repo = repo;
        _application = application;
        _request = request;

        Context = context;

        _tokenSource = new CancellationTokenSource();
        // Caps the whole sign-in, including time the user spends in the browser, at 15 minutes;
        // the token is handed to the MSAL builder in ExecuteAsync.
        _tokenSource.CancelAfter(TimeSpan.FromMinutes(15));
    }

    public void Initialize()
    {
        // Starts the flow on the first call only; later calls find _execute already set and do
        // nothing.
        _execute ??= ExecuteAsync();
    }

    private async Task ExecuteAsync()
    {
        try
        {
            var builder = _application.Value.AcquireTokenInteractive(_request.GetScopes())
                .WithPrompt(Prompt.NoPrompt)
                .WithUseEmbeddedWebView(false)
                .WithSystemWebViewOptions(new SystemWebViewOptions());

            // Optional: provide hints to reduce account picker prompts and speed up sign-in
            if (!string.IsNullOrEmpty(_request.LoginHint))
            {
                builder = builder.WithLoginHint(_request.LoginHint);
            }

            var result = await builder.ExecuteAsync(_tokenSource.Token);

            // A result without an ID token is reported as the no_idtoken error rather than as a
            // response with an empty token.
            if (string.IsNullOrEmpty(result.IdToken))
            {      
                var error = new ProcessErrorResponse
                {
                    ResponseStatus = new ProcessErrors
                    {
                        ErrorCode = "no_idtoken",
                        Message = "ID token is missing after successful login."
                    }
                };

                await _repo.SubmitAcquireTokenResultAsync(Context, error);
                return;
            }

            var res = new AcquireTokenResponse(result.IdToken, AuthenticationCurrentUser: true);

            await _repo.SubmitAcquireTokenResultAsync(Context, res);
        }
        catch (MsalException e)
        {
            // MSAL failures keep their error code and diagnostics; every other exception is
            // reported under the fixed code Unexpected with only its message and stack trace.
            await _repo.SubmitAcquireTokenResultAsync(Context, ToErrorResponse(e));
            return;
        }
        catch (Exception e)
        {
            await _repo.SubmitAcquireTokenResultAsync(Context, ToErrorResponse(e));
            return;
        }
        finally
        {
            // Runs on every path after the submit attempt, so ServiceRepo learns the task ended
            // even if submitting the result throws.
            _repo.Finished(this);
        }
    }

    private static ProcessErrorResponse ToErrorResponse(MsalException e) => new()
    {
        ResponseStatus = new ProcessErrors
        {
            ErrorCode = e.ErrorCode ?? "Microsoft Error",
            Message = e.Message,
            StackTrace = e.StackTrace,
            Errors = ToErrors(e).ToArray(),
            Meta = ExtractMeta(e)
        }
    };

    /// <summary>
    /// Always yields IsRetryable first, then HelpLink, HResult, Source and TargetSite only when
    /// present; an exception with HResult 0 and no help link yields IsRetryable plus whichever of
    /// Source and TargetSite are set.
    /// </summary>
    private static IEnumerable<ProcessError> ToErrors(MsalException e)
    {
        yield return new ProcessError
        {
            ErrorCode = nameof(e.IsRetryable),
            Message = e.IsRetryable.ToString()
        };

        if (!string.IsNullOrEmpty(e.HelpLink))
        {
            yield return new ProcessError
            {
                ErrorCode = nameof(e.HelpLink),
                Message = e.HelpLink
            };
        }

        if (e.HResult != 0)
        {
            yield return new ProcessError
            {
                ErrorCode = nameof(e.HResult),
                Message = e.HResult.ToString()
            };
        }

        if (!string.IsNullOrEmpty(e.Source))
        {
            yield return new ProcessError
            {
                ErrorCode = nameof(e.Source),
                Message = e.Source
            };
        }

        if (e.TargetSite != null)
        {
            yield return new ProcessError
            {
                ErrorCode = nameof(e.TargetSite),
                Message = e.TargetSite.ToString(),
            };
        }

    }

    private static IDictionary<string, string>? ExtractMeta(MsalException e)
    {
        // Returns null when there is no additional data, so Meta stays unset instead of holding an
        // empty dictionary.
        if (e.AdditionalExceptionData.IsEmpty()) return null;

        return e.AdditionalExceptionData.ToDictionaryIgnoreDuplicateKey(p => p.Key, p => p.Value);
    }

    private static ProcessErrorResponse ToErrorResponse(Exception e) => new()
    {
        ResponseStatus = new ProcessErrors
        {
            ErrorCode = "Unexpected",
            Message = e.Message,
            StackTrace = e.StackTrace,
        }
    };

    public void Dispose()
    {
        _tokenSource.Dispose();
        _execute?.Dispose();
        GC.SuppressFinalize(this);
    }
}
