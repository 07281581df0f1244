using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using BrideMex.Common.Collections;
using BrideMex.Common.Util;

namespace BrideMex.Common.Extensions;

public static class ArrayExtension
{
    /// <summary>
    /// Returns empty array if array is null.
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<TValue> OrEmpty<TValue>(this IEnumerable<TValue>? values)
    {
        return values ?? [];
    }
    /// <summary>
    /// Returns empty array if array is null. Returns same type as source if exists
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="values"></param>
    /// <returns></returns>
    public static ICollection<TValue> OrEmptyCast<TValue>(this ICollection<TValue>? values)
    {
        return values ?? [];
    }

    /// <inheritdoc cref="OrEmptyCast{TValue}(ICollection{TValue})" />
    public static TValue[] OrEmptyCast<TValue>(this TValue[]? values)
    {
        return values ?? [];
    }
    /// <summary>
    /// [Legacy] Use this only if you are using .NET Standard 2.0
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="values"></param>
    /// <returns></returns>
    public static IEnumerable<TValue> LegacyWhereNotNull<TValue>(this IEnumerable<TValue?> values) where TValue : class
    {
        return values.OrEmpty()
            .Where(v => v is not null)
            .Select(v => v!);
    }
    /// <summary>
    /// Strictly where not null. throw nullException if source is null
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="values"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">when source is null</exception>
    public static IEnumerable<TValue> WhereNotNull<TValue>(this IEnumerable<TValue?> values) where TValue : class
    {
        if (values is null) throw new ArgumentNullException(nameof(values));
        return values
            .Where(v => v is not null)
            .Select(v => v!);
    }
    /// <summary>
    /// Efficient where not null for value types (int, bool, custom values etc...)
    /// </summary>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static IEnumerable<TValue> WhereNotNull<TValue>(this IEnumerable<TValue?> values) where TValue : struct
    {
        if (values is null) throw new ArgumentNullException(nameof(values));
        return values.Where(v => v.HasValue)
            .Select(v => v!.Value);
    }
    /// <inheritdoc cref="WhereNotNull{TValue}(System.Collections.Generic.IEnumerable{TValue?})"/>
    public static IEnumerable<string> WhereNotEmpty(this IEnumerable<string?> values)
    {
        if (values is null) throw new ArgumentNullException(nameof(values));
        return values.Where(v => !string.IsNullOrEmpty(v))
            .Select(v => v!);
    }
    /// <inheritdoc cref="WhereNotNull{TValue}(System.Collections.Generic.IEnumerable{TValue?})"/>
    public static IEnumerable<string> WhereNotWhiteSpace(this IEnumerable<string?> values)
    {
        if (values is null) throw new ArgumentNullException(nameof(values));
        return values.Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v!);
    }
    /// <summary>
    /// Check ConcurrentDictionary is null or empty
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="dictionary"></param>
    /// <returns></returns>
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this ConcurrentDictionary<TKey, TValue>? dictionary)
        where TKey : notnull where TValue : notnull
    {
        return dictionary is null || !dictionary.Any();
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this ConcurrentBag<TValue>? source)
    {
        return source is null || !source.Any();
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this ConcurrentQueue<TValue>? source)
    {
        return source is null || !source.Any();
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this ConcurrentStack<TValue>? source)
    {
        return source is null || !source.Any();
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this FrozenSet<TValue>? source)
    {
        return source is null || source.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this Dictionary<TKey, TValue>? dictionary)
        where TKey : notnull
    {
        return dictionary is null || dictionary.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this ReadOnlyDictionary<TKey, TValue>? dictionary)
        where TKey : notnull
    {
        return dictionary is null || dictionary.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this FrozenDictionary<TKey, TValue>? dictionary)
        where TKey : notnull
    {
        return dictionary is null || dictionary.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this IImmutableDictionary<TKey, TValue>? dictionary)
        where TKey : notnull
    {
        return dictionary is null || dictionary.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this IDictionary<TKey, TValue>? dictionary)
        where TKey : notnull
    {
        if (dictionary is null) return true;
        if (dictionary is ConcurrentDictionary<TKey, TValue> concurrent)
            return !concurrent.Any();

        return dictionary.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TKey, TValue>([NotNullWhen(false)] this IReadOnlyDictionary<TKey, TValue>? dictionary)
        where TKey : notnull
    {
        if (dictionary is null) return true;
        if (dictionary is ConcurrentDictionary<TKey, TValue> concurrent)
            return !concurrent.Any();

        return dictionary.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this List<TValue>? values)
    {
        return values is null || values.Count == 0;
    }

    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this HashSet<TValue>? values)
    {
        return values is null || values.Count == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this TValue[]? values)
    {
        return values is null || values.Length == 0;
    }
    /// <inheritdoc cref="IsEmpty{TKey,TValue}(System.Collections.Concurrent.ConcurrentDictionary{TKey,TValue})" />
    public static bool IsEmpty<TValue>([NotNullWhen(false)] this IEnumerable<TValue>? values)
    {
        if (values is null) return true;
        return values switch
        {
            HashSet<TValue> set => set.Count == 0,
            List<TValue> list => list.Count == 0,
            TValue[] array => array.Length == 0,
            FrozenSet<TValue> set => set.Count == 0,
            ReadOnlyHashSet<TValue> set => set.Count == 0,
            ImmutableArray<TValue> array => array.Length == 0,
            ImmutableHashSet<TValue> set => set.Count == 0,
            _ => !values.Any()
        };
    }
    /// <summary>
    /// Any items are null
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AnyNull<TValue>(this IEnumerable<TValue>? values)
    {
        return values is not null && values.Any(item => item is null);
    }
    /// <summary>
    /// Any items are null or empty
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AnyNullOrEmpty(this IEnumerable<string>? values)
    {
        return values is not null && values.Any(string.IsNullOrEmpty);
    }
    /// <summary>
    /// Any items are null or white space
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AnyNullOrWhiteSpace(this IEnumerable<string>? values)
    {
        return values is not null && values.Any(string.IsNullOrWhiteSpace);
    }
    /// <summary>
    /// Any items are NOT nulls
    /// </summary>
    /// <param name="values"></param>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    public static bool AnyNotNull<TValue>(this IEnumerable<TValue>? values)
    {
        return values is not null && values.Any(item => item is not null);
    }
    /// <summary>
    /// Any items are NOT null or empty
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AnyNotNullOrEmpty(this IEnumerable<string>? values)
    {
        return values is not null && values.Any(v => !string.IsNullOrEmpty(v));
    }
    /// <summary>
    /// Any items are NOT null or white space
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AnyNotNullOrWhiteSpace(this IEnumerable<string>? values)
    {
        return values is not null && values.Any(v => !string.IsNullOrWhiteSpace(v));
    }
    /// <summary>
    /// All items are NOT null (empty array if source is null)
    /// </summary>
    /// <param name="values"></param>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    public static bool AllNotNull<TValue>(this IEnumerable<TValue>? values)
    {
        return values is null || values.All(item => item is not null);
    }
    /// <summary>
    /// All items are NOT null or empty (empty array if source is null)
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AllNotNullOrEmpty(this IEnumerable<string>? values)
    {
        return values is null || values.All(item => !string.IsNullOrEmpty(item));
    }
    /// <summary>
    /// All items are NOT null or white space (empty array if source is null)
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool AllNotNullOrWhiteSpace(this IEnumerable<string>? values)
    {
        return values is null || values.All(item => !string.IsNullOrWhiteSpace(item));
    }
    /// <summary>
    /// Filter distinct by extracted value. (use Distinct if value is primitive type)
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extractor"></param>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    public static IEnumerable<TValue> DistinctBaseOn<TValue>(this IEnumerable<TValue> source,
        Func<TValue, int> extractor)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(extractor);
        return source.DistinctBy(extractor);
    }
    /// <inheritdoc cref="DistinctBaseOn{TValue}(System.Collections.Generic.IEnumerable{TValue},System.Func{TValue,int})" />
    public static IEnumerable<TValue> DistinctBaseOn<TValue>(this IEnumerable<TValue> source,
        Func<TValue, string> extractor, IEqualityComparer<string>? compare = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(extractor);
        return source.DistinctBy(extractor, compare);
    }
    /// <summary>
    /// Create from other types to a dictionary from IEnumerable.
    /// This extension will check keys are not null and prevent for duplicate key throwing exception.
    /// The first duplicate key will be ignored.
    /// </summary>
    /// <param name="sources"></param>
    /// <param name="keySelector"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TSource> ToDictionaryIgnoreDuplicateKey<TSource, TKey>(
        this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector) where TKey : notnull
    {
        return ToDictionaryIgnoreDuplicateKey(sources, keySelector, s => s, null);
    }
    /// <inheritdoc cref="ToDictionaryIgnoreDuplicateKey{TSource,TKey}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,TKey})" />
    public static Dictionary<TKey, TSource> ToDictionaryIgnoreDuplicateKey<TSource, TKey>(
        this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, IEqualityComparer<TKey>? comparer)
        where TKey : notnull
    {
        return ToDictionaryIgnoreDuplicateKey(sources, keySelector, s => s, comparer);
    }
    /// <summary>
    /// Create from other types to a dictionary from IEnumerable.
    /// This extension will check keys are not null and prevent for duplicate key throwing exception.
    /// The first duplicate key will be ignored.
    /// </summary>
    /// <param name="sources"></param>
    /// <param name="keySelector"></param>
    /// <param name="elementSelector"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TElement> ToDictionaryIgnoreDuplicateKey<TSource, TKey, TElement>(
        this IEnumerable<TSource> sources,
        Func<TSource, TKey> keySelector,
        Func<TSource, TElement> elementSelector)
        where TKey : notnull
    {
        return ToDictionaryIgnoreDuplicateKey(sources, keySelector, elementSelector, null);
    }
    /// <inheritdoc cref="ToDictionaryIgnoreDuplicateKey{TSource,TKey,TElement}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,TKey},System.Func{TSource,TElement})" />
    public static Dictionary<TKey, TElement> ToDictionaryIgnoreDuplicateKey<TSource, TKey, TElement>(
        this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector,
        IEqualityComparer<TKey>? comparer) where TKey : notnull
    {
        if (sources is null) throw new ArgumentNullException(nameof(sources));
        if (keySelector is null) throw new ArgumentNullException(nameof(keySelector));
        if (elementSelector is null) throw new ArgumentNullException(nameof(elementSelector));
        var dictionary = comparer is null
            ? new Dictionary<TKey, TElement>()
            : new Dictionary<TKey, TElement>(comparer);
        foreach (var item in sources)
        {
            var key = keySelector(item);
            if (key is null) continue;
            if (dictionary.TryGetValue(key, out _)) continue;
            dictionary[key] = elementSelector(item);
        }

        return dictionary;
    }

    /// <summary>
    /// Create from other types to a dictionary from IEnumerable.
    /// This extension will check keys are not null and prevent for duplicate key. (overwrite)
    /// Last item will be used.
    /// </summary>
    /// <param name="sources"></param>
    /// <param name="keySelector"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TSource> ToDictionaryOverwriteDuplicateKey<TSource, TKey>(
        this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector) where TKey : notnull
    {
        return ToDictionaryOverwriteDuplicateKey(sources, keySelector, s => s);
    }
    /// <summary>
    /// Create from other types to a dictionary from IEnumerable.
    /// This extension will check keys are not null and prevent for duplicate key. (overwrite)
    /// Last item will be used.
    /// </summary>
    /// <param name="sources"></param>
    /// <param name="keySelector"></param>
    /// <param name="comparer"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TSource> ToDictionaryOverwriteDuplicateKey<TSource, TKey>(
        this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, IEqualityComparer<TKey>? comparer)
        where TKey : notnull
    {
        return ToDictionaryOverwriteDuplicateKey(sources, keySelector, s => s, comparer);
    }
    /// <summary>
    /// Create from other types to a dictionary from IEnumerable.
    /// This extension will check keys are not null and prevent for duplicate key. (overwrite)
    /// Last item will be used.
    /// </summary>
    /// <param name="sources"></param>
    /// <param name="keySelector"></param>
    /// <param name="elementSelector"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    public static Dictionary<TKey, TElement> ToDictionaryOverwriteDuplicateKey<TSource, TKey, TElement>(
        this IEnumerable<TSource> sources,
        Func<TSource, TKey> keySelector,
        Func<TSource, TElement> elementSelector)
        where TKey : notnull
    {
        return ToDictionaryOverwriteDuplicateKey(sources, keySelector, elementSelector, null);
    }
    /// <summary>
    /// Create from other types to a dictionary from IEnumerable.
    /// This extension will check keys are not null and prevent for duplicate key. (overwrite)
    /// Last item will be used.
    /// </summary>
    /// <param name="sources"></param>
    /// <param name="keySelector"></param>
    /// <param name="elementSelector"></param>
    /// <param name="comparer"></param>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static Dictionary<TKey, TElement> ToDictionaryOverwriteDuplicateKey<TSource, TKey, TElement>(
        this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector,
        IEqualityComparer<TKey>? comparer) where TKey : notnull
    {
        if (sources is null) throw new ArgumentNullException(nameof(sources));
        if (keySelector is null) throw new ArgumentNullException(nameof(keySelector));
        if (elementSelector is null) throw new ArgumentNullException(nameof(elementSelector));
        var dictionary = comparer is null
            ? new Dictionary<TKey, TElement>()
            : new Dictionary<TKey, TElement>(comparer);
        foreach (var item in sources)
        {
            var key = keySelector(item);
            if (key is null) continue;
            dictionary[key] = elementSelector(item);
        }

        return dictionary;
    }
    /// <summary>
    /// Extract and create new hashSet from IEnumerable source (ignore null key).
    /// Comparer can defined easily one more time
    /// </summary>
    /// <param name="source"></param>
    /// <param name="comparer"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public static HashSet<TKey> AsHashSet<TKey>(this IEnumerable<TKey> source,
        IEqualityComparer<TKey>? comparer = null) where TKey : notnull
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        return source.AsHashSet(k => k, comparer);
    }
    /// <summary>
    /// Extract and create new hashSet from IEnumerable source (ignore null key).
    /// Comparer can defined easily one more time
    /// </summary>
    /// <param name="source"></param>
    /// <param name="keySelector"></param>
    /// <param name="comparer"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public static HashSet<TKey> AsHashSet<TSource, TKey>(this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector, IEqualityComparer<TKey>? comparer = null) where TKey : notnull
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        if (keySelector is null) throw new ArgumentNullException(nameof(keySelector));
        var hashset = comparer is null ? new HashSet<TKey>() : new HashSet<TKey>(comparer);
        foreach (var key in source.Select(keySelector))
        {
            if (key is null) continue;
            hashset.Add(key);
        }

        return hashset;
    }
    /// <summary>
    /// Create read-only hash-set
    /// </summary>
    /// <param name="source"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    [return: NotNullIfNotNull(nameof(source))]
    public static ReadOnlyHashSet<TKey>? ToReadOnly<TKey>(this HashSet<TKey>? source) where TKey : notnull
    {
        return (ReadOnlyHashSet<TKey>?)source;
    }
    /// <summary>
    /// Create read only dictionary
    /// </summary>
    /// <param name="source"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">Throw if source is null</exception>
    public static ReadOnlyDictionary<TKey, TValue> ToReadOnly<TKey, TValue>(this Dictionary<TKey, TValue> source)
        where TKey : notnull
    {
        ArgumentNullException.ThrowIfNull(source);
        return new ReadOnlyDictionary<TKey, TValue>(source);
    }
    /// <summary>
    /// return null if dictionary is null or key is null or not exists corresponding value. (Does not throw error!)
    /// </summary>
    /// <param name="dic"></param>
    /// <param name="key"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    public static TElement? TryGet<TKey, TElement>(this IDictionary<TKey, TElement>? dic, TKey? key)
        where TKey : notnull
    {
        if (dic is null || key is null) return default;
        return dic.TryGetValue(key, out var result) ? result : default;
    }
    /// <inheritdoc cref="TryGet{TKey,TElement}(System.Collections.Generic.IDictionary{TKey,TElement},TKey)" />
    public static TElement? TryGet<TKey, TElement>(this IDictionary<TKey, TElement>? dic, TKey? key)
        where TKey : struct
    {
        if (dic is null || !key.HasValue) return default;
        return dic.TryGetValue(key.Value, out var result) ? result : default;
    }
    /// <summary>
    /// Try to get nullable value-type value
    /// </summary>
    /// <param name="dic"></param>
    /// <param name="key"></param>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    public static TElement? TryGetStruct<TKey, TElement>(this IDictionary<TKey, TElement>? dic, TKey? key)
        where TKey : notnull where TElement : struct
    {
        if (dic is null || key is null) return null;
        return dic.TryGetValue(key, out var result) ? result : null;
    }

    /// <summary>
    /// Has and contains extension for HashSet
    /// </summary>
    /// <param name="set"></param>
    /// <param name="value"></param>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    public static bool Has<TValue>(this HashSet<TValue>? set, TValue? value) where TValue : class
    {
        if (set.IsEmpty()) return false;
        return value is not null && set.Contains(value);
    }
    /// <inheritdoc cref="Has{TValue}(System.Collections.Generic.HashSet{TValue}?,TValue?)" />
    public static bool Has<TValue>(this HashSet<TValue>? set, TValue? value) where TValue : struct
    {
        if (set.IsEmpty()) return false;
        return value is not null && set.Contains(value.Value);
    }

    /// <summary>
    /// Take all element from end of the array and create a new IEnumerable from last count elements
    /// </summary>
    /// <param name="source"></param>
    /// <param name="count"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static IEnumerable<T> TakeLast<T>(this IList<T> source, int count)
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
        if (count == 0) yield break;
        var size = source.Count;
        var skip = size <= count ? 0 : size - count;
        for (var i = skip; i < size; i++)
        {
            yield return source[i];
        }
    }
    /// <summary>
    /// Take all element from end of the array as new created Array with count elements
    /// </summary>
    /// <param name="source"></param>
    /// <param name="count"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static T[] TakeLast<T>(this T[] source, int count)
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
        if (count == 0) return [];
        if (source.Length <= count) return source;
        var skip = source.Length - count;
        var result = new T[count];
        Array.Copy(source, skip, result, 0, count);
        return result;
    }
    /// <summary>
    /// Append an items on last
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extra"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    [Obsolete("Use concat instead.")]
    public static IEnumerable<T> Append<T>(this IEnumerable<T> source, IEnumerable<T> extra)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(extra);
        return source.Concat(extra);
    }
    /// <summary>
    /// prepend a source on first
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extra"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static IEnumerable<T> Prepend<T>(this IEnumerable<T> source, IEnumerable<T> extra)
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        if (extra is null) throw new ArgumentNullException(nameof(extra));
        foreach (var item in extra.Concat(source))
        {
            yield return item;
        }
    }
    /// <summary>
    /// Append item to source array and return new created array
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extra"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static T[] AppendToArray<T>(this T[] source, T extra)
    {
        if (extra is null) throw new ArgumentNullException(nameof(extra));
        if (source.IsEmpty()) return [extra];
        var length = source.Length;
        var arr = new T[length + 1];
        Array.Copy(source, arr, length);
        arr[length] = extra;
        return arr;
    }
    /// <summary>
    /// Same as AppendToArray may reduce source collection if reached the limit
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extra"></param>
    /// <param name="collectionLimit"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static T[] AppendToArray<T>(this T[] source, T extra, int collectionLimit)
    {
        if (extra is null) throw new ArgumentNullException(nameof(extra));
        if (collectionLimit <= 0) throw new ArgumentOutOfRangeException(nameof(collectionLimit));
        if (source.IsEmpty() || collectionLimit == 1) return [extra];
        var length = source.Length;
        if (length < collectionLimit) return source.AppendToArray(extra);
        var arr = new T[collectionLimit];
        var skip = length - collectionLimit + 1;
        Array.Copy(source, skip, arr, 0, collectionLimit - 1);
        arr[collectionLimit - 1] = extra;
        return arr;
    }
    /// <summary>
    /// Append item to source array and return new created array
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extra"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static T[] PrependToArray<T>(this T[] source, T extra)
    {
        if (extra is null) throw new ArgumentNullException(nameof(extra));
        if (source.IsEmpty()) return [extra];
        var length = source.Length;
        var arr = new T[length + 1];
        arr[0] = extra;
        Array.Copy(source, 0, arr, 1, length);
        return arr;
    }
    /// <summary>
    /// Same as prependToArray may reduce source collection if reached the limit
    /// </summary>
    /// <param name="source"></param>
    /// <param name="extra"></param>
    /// <param name="collectionLimit"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static T[] PrependToArray<T>(this T[] source, T extra, int collectionLimit)
    {
        if (extra is null) throw new ArgumentNullException(nameof(extra));
        if (collectionLimit <= 0) throw new ArgumentOutOfRangeException(nameof(collectionLimit));
        if (source.IsEmpty() || collectionLimit == 1) return [extra];
        var length = source.Length;
        if (length < collectionLimit) return source.PrependToArray(extra);
        var arr = new T[collectionLimit];
        arr[0] = extra;
        Array.Copy(source, 0, arr, 1, collectionLimit - 1);
        return arr;
    }
    /// <summary>
    /// Create new array without the element in that index
    /// </summary>
    /// <param name="source"></param>
    /// <param name="index"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T[] RemoveAt<T>(this T[] source, int index)
    {
        if (source is null) throw new ArgumentNullException(nameof(source));
        if (source.Length == 0) throw new ArgumentOutOfRangeException(nameof(source), "source array is empty");
        if (index < 0 || index >= source.Length)
            throw new ArgumentOutOfRangeException(nameof(index), index, "index is out of range of source array");
        if (source.Length == 1) return [];
        var arr = new T[source.Length - 1];
        if (index > 0)
        {
            Array.Copy(source, 0, arr, 0, index);
        }

        if (index < source.Length - 1)
        {
            Array.Copy(source, index + 1, arr, index, source.Length - index - 1);
        }

        return arr;
    }

    /// <summary>
    /// Convert from ISet of values (Int) to array of nullable values (Int?)
    /// </summary>
    /// <param name="sets"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    [return: NotNullIfNotNull(nameof(sets))]
    public static T?[]? ToArrayInNullable<T>(this ISet<T>? sets) where T : struct
    {
        if (sets is null) return null;
        return sets.Select(item => (T?)item).ToArray();
    }

    /// <summary>
    /// Convert from array of values (Int) to array of nullable values (Int?)
    /// </summary>
    /// <param name="sets"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    [return: NotNullIfNotNull(nameof(sets))]
    public static T?[]? ToArrayInNullable<T>(this T[]? sets) where T : struct
    {
        if (sets is null) return null;
        var result = new T?[sets.Length];
        for (var i = 0; i < sets.Length; i++)
        {
            result[i] = sets[i];
        }

        return result;
    }
    /// <summary>
    /// div and split into sub arrays (Batch processing)
    /// </summary>
    /// <param name="items"></param>
    /// <param name="size"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    /// <exception cref="ArgumentOutOfRangeException">Throw if size is smaller or equals zero</exception>
    public static IEnumerable<ArraySpan<T>> Batch<T>(this T[]? items, int size)
    {
        if (size <= 0) throw new ArgumentOutOfRangeException(nameof(size), size, "Size of batch array process should be bigger than zero");
        if (items is null) yield break;

        var enumerator = new ArraySpanBatchEnumerator<T>(items, size);
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Count > 0)
            {
                yield return enumerator.Current;
            }
        }
    }
}
