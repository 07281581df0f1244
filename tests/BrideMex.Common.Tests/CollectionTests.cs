/*
 * Tests of the array and collection extensions and of ArraySpan.
 */
using BrideMex.Common.Collections;
using BrideMex.Common.Extensions;

namespace BrideMex.Common.Tests;

public class CollectionTests
{
    [Fact]
    public void Batch_SplitsIntoSlicesWithRemainderLast()
    {
        int[] items = [1, 2, 3, 4, 5, 6, 7];

        var batches = items.Batch(3).Select(b => b.AsArray()).ToList();

        Assert.Equal([[1, 2, 3], [4, 5, 6], [7]], batches);
        Assert.Empty(((int[]?)null).Batch(3));
    }

    [Fact]
    public void ToReadOnly_ViewsTheSourceAndCountsAsEmptyWhenItIs()
    {
        var set = new HashSet<string> { "a" };
        var readOnly = set.ToReadOnly();
        Assert.False(((IEnumerable<string>)readOnly).IsEmpty());

        set.Add("b");
        set.Remove("a");

        Assert.Equal(["b"], readOnly);
        Assert.Null(((HashSet<string>?)null).ToReadOnly());
        Assert.True(((IEnumerable<int>)new HashSet<int>().ToReadOnly()).IsEmpty());
        Assert.Equal(2, new Dictionary<string, int> { ["x"] = 2 }.ToReadOnly()["x"]);
    }

    [Fact]
    public void ArrayExtensions_BuildNewArraysAndDictionaries()
    {
        int[] source = [1, 2, 3];

        Assert.Equal([2, 3, 4], source.AppendToArray(4, 3));
        Assert.Equal([0, 1, 2], source.PrependToArray(0, 3));
        Assert.Equal([1, 3], source.RemoveAt(1));
        Assert.Equal([2, 3], source.TakeLast(2));
        Assert.Equal([1, 2, 3], source);
        var pairs = new[] { ("k", 1), ("K", 2) };
        Assert.Equal(1, pairs.ToDictionaryIgnoreDuplicateKey(p => p.Item1, p => p.Item2, StringComparer.OrdinalIgnoreCase)["k"]);
        Assert.Equal(2, pairs.ToDictionaryOverwriteDuplicateKey(p => p.Item1, p => p.Item2, StringComparer.OrdinalIgnoreCase)["k"]);
        Assert.Equal(["a"], new[] { null, "a" }.WhereNotNull());
    }

    [Fact]
    public void ArraySpan_SlicesAndEnumeratesItsWindowOnly()
    {
        int[] array = [0, 1, 2, 3, 4, 5];
        var span = new ArraySpan<int>(array, 1, 4).Slice(1, 2);

        Assert.Equal(2, span.Offset);
        Assert.Equal([2, 3], span.ToList());
        Assert.Equal(3, span[1]);
        Assert.Equal(1, ((IList<int>)span).IndexOf(3));
        Assert.Equal(-1, ((IList<int>)span).IndexOf(4));
        Assert.Equal([4, 5], new ArraySpan<int>(array, 4).AsArray());
        Assert.Equal([3], span.Slice(1));
    }

    public static TheoryData<Action> BadArguments => new()
    {
        () => new[] { 1 }.Batch(0).ToList(),
        () => new[] { 1 }.RemoveAt(1),
        () => new[] { 1 }.AppendToArray(2, 0),
        () => new[] { 1 }.TakeLast(-1),
        () => new ArraySpan<int>([1, 2], 1, 2).GetHashCode(),
        () => new ArraySpan<int>([1, 2], 3).GetHashCode(),
        () => new ArraySpan<int>([1, 2]).Slice(1, 2),
        () => new ArraySpan<int>([1, 2]).Slice(3),
        () => _ = new ArraySpan<int>([1, 2], 1)[1],
    };

    [Theory]
    [MemberData(nameof(BadArguments))]
    public void OutOfRangeArguments_Throw(Action call)
    {
        Assert.Throws<ArgumentOutOfRangeException>(call);
    }

    [Fact]
    public void DefaultArraySpan_RefusesToEnumerate()
    {
        Assert.Throws<InvalidOperationException>(() => default(ArraySpan<int>).GetEnumerator());
    }
}
