/*
 * The state of ListDictionary (Match.cs): its two parallel lists, null while empty, and the
 * enumerator's position, dictionary, current pair and whether it gives DictionaryEntry items.
 * It is never fixed-size nor synchronized.
 */
using System.Collections;
using System.Collections.Generic;

namespace OBBENOR.common
{
    public partial class ListDictionary<K, V>
    {
        private List<K> keys;
        private List<V> values;

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        public partial struct Enumerator
        {
            private int i;
            private ListDictionary<K, V> dict;
            private KeyValuePair<K, V> current;
            private bool asEntry;
        }
    }
}
