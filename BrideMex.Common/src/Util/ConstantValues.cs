/*
 * For each ConstantValue subtype, builds and caches a case-insensitive map from the Value of each
 * public static field of that type to the field's instance, using reflection. Get fills the cache
 * lazily on first use. GetValue and IsExist only look values up. FindValue falls back to
 * constructing a new instance from the string when no field matches. GetFindValueMethod gives a
 * closed FindValue<T> MethodInfo, cached per type, for callers that only hold a Type at runtime.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using BrideMex.Common.Extensions;

namespace BrideMex.Common.Util
{
    public static class ConstantValues
    {
        private static readonly ConcurrentDictionary<Type, IDictionary> StaticFields = new ConcurrentDictionary<Type, IDictionary>();
        private static readonly ConcurrentDictionary<Type, MethodInfo> FindValues = new ConcurrentDictionary<Type, MethodInfo>();

        public static MethodInfo? GetFindValueMethod(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Types that are not ConstantValue return null instead of reaching MakeGenericMethod,
            // which would throw because of the T : ConstantValue constraint.
            if (!typeof(ConstantValue).IsAssignableFrom(type))
            {
                return null;
            }

            var findValueMethod = FindValues.TryGet(type);
            if (findValueMethod != null)
            {
                return findValueMethod;
            }

            var method = typeof(ConstantValues).GetMethod(nameof(FindValue), new[] { typeof(string) });
            if (method == null)
            {
                throw new InvalidOperationException("ConstantValues unable to get method");
            }

            findValueMethod = method.MakeGenericMethod(type);
            // If two threads race here, GetOrAdd keeps one MethodInfo and both callers receive
            // that stored instance.
            return FindValues.GetOrAdd(type, findValueMethod);
        }

        public static T? FindValue<T>(string value)
            where T : ConstantValue
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var newValue = Get<T>().TryGet(value);
            if (newValue != null)
            {
                return newValue;
            }

            // This fallback needs T to have a public constructor taking a single string. The new
            // instance is not added to the cached map, so each miss creates a fresh object.
            return (T)Activator.CreateInstance(typeof(T), value)!;
        }

        public static T? GetValue<T>(string value)
            where T : ConstantValue
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return Get<T>().TryGet(value);
        }

        public static bool IsExist<T>([NotNullWhen(true)] string? value)
            where T : ConstantValue
        {
            if (value.IsNullOrEmpty())
            {
                return false;
            }
            return Get<T>().TryGet(value) != null;
        }

        public static Dictionary<string, T> Get<T>()
            where T : ConstantValue
        {
            var type = typeof(T);
            // The cast holds because entries for a type are only ever created by EvaluateValues
            // for that same T. Under contention the factory may run more than once, but only one
            // dictionary is kept.
            return (Dictionary<string, T>)StaticFields.GetOrAdd(type, _ => EvaluateValues<T>());
        }

        private static Dictionary<string, T> EvaluateValues<T>()
           where T : ConstantValue
        {
            var type = typeof(T);
            var dict = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            // Only fields declared with exactly type T are collected; fields typed as a base
            // class, derived class or interface are skipped.
            var fields = type.GetFields().Where(f => f != null && f.IsStatic && f.IsPublic && f.FieldType == type);
            foreach (var field in fields)
            {
                if (field.GetValue(null) is T value && value.Value != null)
                {
                    // Fields with a null Value are skipped. Two fields whose values differ only in
                    // case share one key, and the later field in reflection order wins.
                    dict[value.Value] = value;
                }
            }

            return dict;
        }
    }
}
