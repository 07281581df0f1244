/*
 * Runs an asynchronous action every interval until disposed, one run at a time: a TPL Dataflow
 * ActionBlock that holds a single item runs it, so a tick that comes while a run is going is
 * dropped. Disposing stops the ticks; a run already going finishes.
 */
using System.Threading.Tasks.Dataflow;

namespace Portal.Core.Utils;

public sealed class ScheduleActionBlock : IDisposable
{
    private readonly CancellationTokenSource _cancellation = new();

    public ScheduleActionBlock(Func<Task> action, int intervalMs)
    {
        var block = new ActionBlock<bool>(_ => action(), new ExecutionDataflowBlockOptions
        {
            BoundedCapacity = 1,
            CancellationToken = _cancellation.Token
        });
        _ = TickAsync(block, intervalMs, _cancellation.Token);
    }

    private static async Task TickAsync(ActionBlock<bool> block, int intervalMs, CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(intervalMs));
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                _ = block.Post(true);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public void Dispose()
    {
        _cancellation.Cancel();
    }
}
