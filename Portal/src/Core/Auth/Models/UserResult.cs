/*
 * Collects the outcome of several threads that race to resolve the same user. Each worker reports
 * once through SetUser: the first non-null user wins, and every failure is kept as a
 * ResolveSidError. A semaphore that starts at zero is released as soon as a user arrives or all
 * threadCount workers have reported. GetResponseAsync waits on it for at most TimeOutSeconds
 * before building the response.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Portal.Services.Models.Auth;

namespace Portal.Core.Auth.Models;

public class UserResult
{
    private readonly int _threadCount;
    private readonly SemaphoreSlim _semaphore;
    private readonly object _lock;
    private readonly List<Thread> _threads;
    private readonly List<ResolveSidError> _errors;
    public const int TimeOutSeconds = 10;

    private SidInfo _user;
    private int _completedTaskCount;

    public UserResult(int threadCount)
    {
        _threadCount = threadCount;
        _semaphore = new SemaphoreSlim(0);
        _lock = new object();
        _threads = new List<Thread>(threadCount);
        _errors = new List<ResolveSidError>(threadCount);
    }

    /// <summary>
    /// Example with threadCount 3: a failure first brings the count to 1 and returns without
    /// releasing. A success next stores the user and releases. A later failure still records its
    /// error and, since a user is set, releases again.
    /// </summary>
    public void SetUser(string methodName, SidInfo user, string errorMsg)
    {
        var error = user is null ? new ResolveSidError { Method = methodName, Message = errorMsg } : null;
        lock (_lock)
        {
            _completedTaskCount++;

            // thread safe way to update shared user
            if (user is not null && _user is null)
            {
                _user = user;
            }

            if (error is not null)
            {
                _errors.Add(error);
            }

            // first thread with valid data or all threads completed
            if (_user is null)
            {
                if (_completedTaskCount < _threadCount)
                {
                    return;
                }
            }

            // release waiting thread, let other threads exit
            _semaphore.Release();
        }
    }

    private ResolveSidError[] Errors
    {
        get { lock (_lock) return _errors.ToArray(); }
    }

    public void StartThread(Thread thread)
    {
        //grant permission to the idle application to close the background worker thread
        thread.IsBackground = true;
        _threads.Add(thread);
        thread.Start();
    }

    public async Task<GetSidInfoResponse> GetResponseAsync()
    {
        // On timeout the response carries TimedOut and whatever errors have arrived so far, with
        // no user.
        if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(TimeOutSeconds)))
        {
            return new GetSidInfoResponse
            {
                Error = new GetSidError
                {
                    ErrorCode = ErrorCodes.TimedOut,
                    Message = "The operation has timed out"
                },
                Failed = Errors
            };
        }

        var user = _user;

        // Release semaphore in case there is more than one Get call.
        _semaphore.Release();

        // Null here means every worker reported failure before the timeout.
        if (user is null)
        {
            return new GetSidInfoResponse
            {
                Error = new GetSidError
                {
                    ErrorCode = ErrorCodes.AdUserNotFound,
                    Message = "Active Directory User not found"
                },
                Failed = Errors
            };
        }

        return new GetSidInfoResponse
        {
            Value = user,
            Failed = Errors
        };
    }
}
