/*
 * Walks an array in consecutive slices of at most Size items; the last slice holds the remainder.
 */
using BrideMex.Common.Collections;

namespace BrideMex.Common.Extensions;

public struct ArraySpanBatchEnumerator<T>
{
    private readonly T[] _items;
    private readonly int _size;
    private int _offset;

    public ArraySpanBatchEnumerator(T[] items, int size)
    {
        _items = items;
        _size = size;
        _offset = 0;
        Current = default;
    }

    public ArraySpan<T> Current { get; private set; }

    public bool MoveNext()
    {
        if (_offset >= _items.Length)
        {
            return false;
        }

        var count = Math.Min(_size, _items.Length - _offset);
        Current = new ArraySpan<T>(_items, _offset, count);
        _offset += count;
        return true;
    }
}
