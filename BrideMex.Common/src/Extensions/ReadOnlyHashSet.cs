/*
 * A read-only view of a HashSet: reads go to the wrapped set, so later changes to it show through.
 */
using System.Collections;

namespace BrideMex.Common.Extensions;

public class ReadOnlyHashSet<T> : IReadOnlySet<T>
{
    private readonly HashSet<T> _set;

    public ReadOnlyHashSet(HashSet<T> set)
    {
        _set = set ?? throw new ArgumentNullException(nameof(set));
    }

    public int Count => _set.Count;

    public bool Contains(T item) => _set.Contains(item);

    public bool IsProperSubsetOf(IEnumerable<T> other) => _set.IsProperSubsetOf(other);

    public bool IsProperSupersetOf(IEnumerable<T> other) => _set.IsProperSupersetOf(other);

    public bool IsSubsetOf(IEnumerable<T> other) => _set.IsSubsetOf(other);

    public bool IsSupersetOf(IEnumerable<T> other) => _set.IsSupersetOf(other);

    public bool Overlaps(IEnumerable<T> other) => _set.Overlaps(other);

    public bool SetEquals(IEnumerable<T> other) => _set.SetEquals(other);

    public IEnumerator<T> GetEnumerator() => _set.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static explicit operator ReadOnlyHashSet<T>?(HashSet<T>? set) => set is null ? null : new ReadOnlyHashSet<T>(set);
}
