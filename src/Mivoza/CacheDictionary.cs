/*
 * A Dictionary whose Get returns the stored value for a key, or first stores the given value and
 * then returns it.
 */
using System.Collections.Generic;

namespace Mivoza
{
    public class CacheDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public TValue Get(TKey key, TValue value)
        {
            if (ContainsKey(key))
                return this[key];
            Add(key, value);
            return this[key];
        }
    }
}
