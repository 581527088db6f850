// Stand-in for Odin Inspector's attributes and Sirenix.Utilities' extension methods (the extensions behave for real).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public partial class ReadOnlyAttribute : Attribute { }
}

namespace Sirenix.Serialization
{
    internal class NamespacePlaceholder { }
}

namespace Sirenix.Utilities
{
    public static partial class LinqExtensions
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
            return source;
        }

        public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            foreach (var item in range) hashSet.Add(item);
        }
    }

    public static partial class RectExtensions
    {
        public static Rect SetCenter(this Rect rect, Vector2 center) => new Rect(center - rect.size / 2f, rect.size);
        public static Rect SetMin(this Rect rect, Vector2 min) => new Rect(min, rect.max - min);
        public static Rect SetMax(this Rect rect, Vector2 max) => new Rect(rect.min, max - rect.min);
    }
}
