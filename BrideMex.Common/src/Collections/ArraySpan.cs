/*
 * ArraySpan<T> is a read-only value type that describes a window, given by an offset and a count,
 * over a shared array without copying it. The indexer, slicing, CopyTo and the IList lookups all
 * find an element by adding Offset to the caller's index into the underlying array. The
 * constructors check the range, so Offset + Count never goes past the array length. A default
 * instance has a null array: most members reject it through ThrowInvalidOperationIfDefault, while
 * IsEmpty, AsArray and GetHashCode treat it as empty. Enumeration uses a private struct enumerator
 * that copies the bounds when it is created.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using BrideMex.Common.Extensions;

namespace BrideMex.Common.Collections
{
    /// <summary>
    /// 数组分段，用于复用数组时，以及网络传输的时候
    /// </summary>
    /// <typeparam name="T">数组元素类型</typeparam>
    public readonly struct ArraySpan<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// 分段偏移
        /// </summary>
        /// <value>分段偏移</value>
        public int Offset { get; }

        /// <summary>
        /// 分段中元素
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// 是否为空
        /// </summary>
        public bool IsEmpty => _array is null || Count == 0;

        #region Construction

        /// <summary>
        /// 分段构造
        /// </summary>
        /// <param name="array">数组</param>
        public ArraySpan(T[] array)
        {
            // The span covers the whole array, so Offset is 0 and Count is the array length.
            _array = array ?? throw new ArgumentNullException("array");
            Offset = 0;
            Count = array.Length;
        }

        /// <summary>
        /// 分段构造
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="offset">偏移量</param>
        public ArraySpan(T[] array, int offset)
        {
            if (array == null) throw new ArgumentNullException("array");
            // An offset equal to array.Length is allowed and gives an empty span; for example,
            // length 4 and offset 4 give Count 0.
            if (offset < 0 || offset > array.Length)
                throw new ArgumentOutOfRangeException("offset",
                    offset,
                  $"Offset is out of boundary of Array. Array size is {array.Length}");

            _array = array;
            Offset = offset;
            Count = array.Length - offset;
        }

        /// <summary>
        /// 分段构造
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">分段中元素数量</param>
        public ArraySpan(T[] array, int offset, int count)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (offset < 0 || offset > array.Length)
                throw new ArgumentOutOfRangeException("offset",
                    offset,
                  $"Offset is out of boundary of Array. Array size is {array.Length}");
            // Comparing count with array.Length - offset avoids adding offset and count, which
            // could overflow int. For example, with length 10 and offset 3, count can be at most
            // 7.
            if (count < 0 || count > array.Length - offset)
                throw new ArgumentOutOfRangeException("count",
                    count,
                $"Count combine with offset is out of boundary of Array. Array size is {array.Length}, offset as {offset}");

            _array = array;
            Offset = offset;
            Count = count;
        }

        #endregion

        /// <summary>
        /// 分段中指定位置的元素
        /// 由于数组本身是引用类型，因此不需要使用ref readonly分离
        /// </summary>
        /// <returns>分段中指定位置的元素</returns>
        public T this[int index]
        {
            get
            {
                // The index is checked against Count, not the array length, so elements outside
                // the window cannot be reached. On a default instance Count is 0, so this check
                // throws before the null check below.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index", index,
                       $"Span count is {Count}, index is over the boundary.");
                if (_array is null)
                    throw new InvalidOperationException("Array buffer is null");
                // The span-relative index maps to an absolute one; for example, Offset 3 and index
                // 2 read array[5].
                return _array[Offset + index];
            }
            set
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index", index,
                       $"Span count is {Count}, index is over the boundary.");
                if (_array is null)
                    throw new InvalidOperationException("Array buffer is null");
                // The setter works on a readonly struct because it writes into the array, not the
                // struct. The change is seen by the original array and by every span over it.
                _array[Offset + index] = value;
            }
        }

        /// <summary>
        /// 新对象，每次使用都会新创建，推荐缓存本地供使用
        /// </summary>
        /// <returns>枚举器</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // A default instance throws InvalidOperationException here, before the enumerator's
            // own checks run.
            ThrowInvalidOperationIfDefault();
            return new ArraySpanEnumerator(this);
        }

        /// <summary>
        /// 从数组零位拷贝内容至目标数组
        /// </summary>
        /// <param name="destination">目标数组</param>
        public void CopyTo(T[] destination) => CopyTo(destination, destinationIndex: 0);

        /// <summary>
        /// 从指定偏移地址拷贝内容至目标数组
        /// </summary>
        /// <param name="destination">目标数组</param>
        /// <param name="destinationIndex">目标数组起始地址</param>
        /// <exception cref="ArgumentException">目标数组写起始位置+分段元素数量大于数组长度</exception>
        /// <exception cref="InvalidOperationException">数组未设置</exception>
        public void CopyTo(T[] destination, int destinationIndex)
        {
            ThrowInvalidOperationIfDefault();
            // This copies Count elements starting at Offset. Array.Copy throws if destination is
            // null or has too little room after destinationIndex.
            Array.Copy(_array, Offset, destination, destinationIndex, Count);
        }

        /// <summary>
        /// 转成新数组
        /// </summary>
        /// <returns>新数组</returns>
        public T[] AsArray()
        {
            // Empty and default spans return the shared empty array. Any other span returns a
            // fresh copy, so later writes through the span do not reach it.
            if (Count == 0 || _array is null)
                return Array.Empty<T>();
            T[] newArray = new T[Count];
            Array.Copy(_array, Offset, newArray, 0, Count);
            return newArray;
        }

        /// <summary>
        /// 重载哈希
        /// </summary>
        /// <returns>哈希值</returns>
        public override int GetHashCode()
        {
            // The array's own hash is combined with Offset and Count, which matches Equals
            // comparing the array by reference. A default instance hashes to 0.
            if (_array is not null)
                return HashCode.Combine(Offset, Count, _array.GetHashCode());
            else
                return 0;
        }

        /// <summary>
        /// 切分数组段
        /// </summary>
        /// <param name="index">开始切片位置</param>
        /// <returns>切片结果</returns>
        /// <exception cref="Exception">切片报错</exception>
        public ArraySpan<T> Slice(int index)
        {
            ThrowInvalidOperationIfDefault();
            // An index equal to Count gives an empty slice at the end. For example, Offset 2 and
            // Count 5 with Slice(5) give Offset 7 and Count 0. The constructor checks the new
            // range again.
            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException("index", index,
                  $"Index is out of boundary of array {_array.Length}[{Offset}..{Count}]");
            return new ArraySpan<T>(_array, Offset + index, Count - index);
        }

        /// <summary>
        /// 切分数组段
        /// </summary>
        /// <param name="index">开始切片位置</param>
        /// <param name="count">切片使用数组长度</param>
        /// <returns>切片结果</returns>
        /// <exception cref="Exception">切片报错</exception>
        public ArraySpan<T> Slice(int index, int count)
        {
            ThrowInvalidOperationIfDefault();
            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException("index", index,
                   $"Index is out of boundary of array {_array.Length}[{Offset}..{Count}]");

            // For example, Count 5 and index 2 allow count up to 3, and the result starts at
            // Offset + 2.
            if (count < 0 || count > Count - index)
                throw new ArgumentOutOfRangeException("count", count, "Unable to slice due to size bigger than new segment.");

            return new ArraySpan<T>(_array, Offset + index, count);
        }

        #region private

        
        private void ThrowInvalidOperationIfDefault()
        {
            if (_array is null)
                throw new InvalidOperationException("Array is null");
        }

        public override bool Equals([NotNullWhen(true)] object? obj)
        {
            // A null argument or a value of any other type returns false.
            if (obj is ArraySpan<T> objSpan)
            {
                return Equals(objSpan);
            }
            return false;
        }

        /// <summary>
        /// Arrays are compared by reference, so spans over different arrays with equal contents are
        /// not equal, while two default instances are equal.
        /// </summary>
        public bool Equals(ArraySpan<T> obj)
            => obj._array == _array &&
                 obj.Offset == Offset &&
                 obj.Count == Count;

        public static bool operator ==(ArraySpan<T> a, ArraySpan<T> b)
             => a.Equals(b);

        public static bool operator !=(ArraySpan<T> a, ArraySpan<T> b)
            => !(a == b);

        public static implicit operator ArraySpan<T>(T[] array) => new ArraySpan<T>(array.OrEmptyCast());

        #endregion

        #region interface implementation

        private readonly T[] _array;

        int IList<T>.IndexOf(T item)
        {
            ThrowInvalidOperationIfDefault();
            // Array.IndexOf returns an absolute position, and subtracting Offset makes it relative
            // to the span. For example, Offset 3 and a match at 5 give 2. Any negative result maps
            // to -1.
            int index = Array.IndexOf(_array, item, Offset, Count);
            return index < 0 ? -1 : index - Offset;
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The span's length is fixed, so the members that add or remove elements throw
        /// NotSupportedException.
        /// </summary>
        bool ICollection<T>.IsReadOnly => true;

        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Contains(T item)
        {
            ThrowInvalidOperationIfDefault();
            return Array.IndexOf(_array, item, Offset, Count) >= 0;
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        /// <summary>
        /// GetEnumerator returns this struct as IEnumerator&lt;T&gt;, so it is boxed on each call.
        /// </summary>
        private struct ArraySpanEnumerator : IEnumerator<T>, IEnumerator
        {
            private readonly T[] _array;
            private readonly int _start;
            private readonly int _end; // cache Offset + Count, since it's a little slow
            private int _current;

            internal ArraySpanEnumerator(ArraySpan<T> arraySegment)
            {
                if (arraySegment._array == null)
                    throw new ArgumentException("ArraySpan's buffer is null", "arraySegment");
                if (arraySegment.Offset < 0)
                    throw new ArgumentException("ArraySpan's Offset is less than 0", "arraySegment");
                if (arraySegment.Count < 0)
                    throw new ArgumentException("ArraySpan's Count is less than 0", "arraySegment");
                // Offset + Count must fit inside the buffer, which is the same range rule the
                // constructors enforce.
                if (arraySegment.Offset + arraySegment.Count > arraySegment._array.Length)
                    throw new ArgumentException(
                        $"ArraySpan's buffer size is {arraySegment._array.Length}, but range is [{arraySegment.Offset}..{arraySegment.Count}]",
                        "arraySegment");

                _array = arraySegment._array ?? throw new ArgumentException("ArraySpan buffer is null");
                _start = arraySegment.Offset;
                _end = arraySegment.Offset + arraySegment.Count;
                // The position starts one before the first element, so the first MoveNext lands on
                // Offset.
                _current = arraySegment.Offset - 1;
            }

            public bool MoveNext()
            {
                // After the end the position stays at _end, so further MoveNext calls keep
                // returning false without moving on.
                if (_current >= _end) return false;
                _current++;
                return _current < _end;
            }

            public T Current
            {
                get
                {
                    // Reading Current before the first MoveNext, or after MoveNext has returned
                    // false, throws InvalidOperationException.
                    if (_current < _start) throw new InvalidOperationException("InvalidOperation_EnumNotStarted");
                    if (_current >= _end) throw new InvalidOperationException("InvalidOperation_EnumEnded");
                    return _array[_current];
                }
            }

            object IEnumerator.Current => Current;

            /// <summary>
            /// Reset puts the position back before the first element, so the span can be enumerated
            /// again.
            /// </summary>
            void IEnumerator.Reset() => _current = _start - 1;

            public void Dispose() { }// nothing to dispose
        }
    }
}
