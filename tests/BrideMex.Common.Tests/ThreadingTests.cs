/*
 * Tests of TimeoutManager ticks and of TaskUtil.Handle on nested AggregateExceptions.
 */
using BrideMex.Common.Threading;
using BrideMex.Common.Threading.Tasks;

namespace BrideMex.Common.Tests;

public class ThreadingTests
{
    [Fact]
    public async Task TimeoutManager_CompletesNextTimeoutOnEachTick()
    {
        using var manager = new TimeoutManager(TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(20));
        var first = manager.NextTimeout;

        await first.WaitAsync(TimeSpan.FromSeconds(5));
        await manager.NextTimeout.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.NotSame(first, manager.NextTimeout);
        using var idle = new TimeoutManager(TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        Assert.False(idle.NextTimeout.IsCompleted);
    }

    [Fact]
    public void Handle_PassesEveryNestedExceptionInOrder()
    {
        var a = new InvalidOperationException("a");
        var b = new ArgumentException("b");
        var c = new TimeoutException("c");
        var seen = new List<Exception>();

        new AggregateException(a, new AggregateException(b, new AggregateException(c))).Handle(seen.Add);

        Assert.Equal([a, b, c], seen);
    }

    [Fact]
    public void Handle_NeedsAHandlerButNoException()
    {
        var calls = 0;
        TaskUtil.Handle(null!, _ => calls++);

        Assert.Equal(0, calls);
        Assert.Throws<ArgumentNullException>(() => new AggregateException().Handle((Action<Exception>)null!));
    }
}
