/*
 * Holds items with relative weights and picks one at random in proportion to its weight. Add
 * builds a new, longer array each time. The one-argument Add together with IEnumerable lets a
 * table be written with collection-initializer syntax.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mivoza {
    public class DropTable<T> : IEnumerable<(T, float)> {
        private (T, float)[] items;

        public DropTable(params (T, float)[] items) {
            this.items = items;
        }

        public DropTable<T> Add(T item, float weight) {
            items = items.Append((item, weight)).ToArray();
            return this;
        }

        public void Add((T, float) item) => Add(item.Item1, item.Item2);

        public IEnumerator<(T, float)> GetEnumerator() => ((IEnumerable<(T, float)>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Walks the normalized running total and returns the first item whose total reaches a
        /// random value between 0 and 1. With weights 1 and 3, the thresholds are 0.25 and 1.0, so
        /// a roll of 0.6 returns the second item. The final return covers a float total that ends
        /// just short of the value. On an empty table, Last throws.
        /// </summary>
        public T Roll() {
            var value = Random.value;
            var totalChance = items.Sum(x => x.Item2);
            var valueSoFar = 0f;
            foreach (var item in items) {
                valueSoFar += item.Item2 / totalChance;
                if (valueSoFar >= value) return item.Item1;
            }

            return items.Last().Item1;
        }
    }
}
