/*
 * Keeps keys and values in two parallel lists taken lazily from a collection pool, so entries stay
 * in insertion order and every lookup is a linear IndexOf scan. Every mutating path touches both
 * lists together, keeping keys[i] paired with values[i], and a null key list means the collection
 * is empty. Marshal writes a compact count followed by each key and then its value, and UnMarshal
 * reads the same layout back. On reading, fresh instances of K and V let the private helpers
 * choose an encoding from the runtime type. Those helpers recurse into lists, dictionaries and
 * nested marshallable objects.
 */
#region PublicVersion

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace OBBENOR
{
    /// <summary>
    /// Callback signature that receives a protocol id and an opaque argument object.
    /// </summary>
    public delegate void RpcTimeOutHandlerDelegate(uint dwProtocolID, Object oArg);
}

#region PublicVersion
namespace OBBENOR.common
{
    /// <summary>
    ///     带有列表的字典(有序，不支持序列化)
    /// </summary>
    public partial class ListDictionary<K, V>
        : IDictionary<K, V>
        , IMarshallable
        , IDictionary
    {
        /// <summary>
        ///     构造
        /// </summary>
        public ListDictionary()
        {
        }

        /// <summary>
        ///     通过表检索值
        /// </summary>
        public V this[K key]
        {
            get
            {
                // Both indexer accessors reject null keys, so no key stored through the indexer is
                // ever null.
                if (key == null)
                    throw new ArgumentNullException();
                // A null key list means nothing was added or the collection was cleared, so the
                // lookup falls through to KeyNotFoundException.
                if(keys != null)
                {
                    // Linear search using the default equality of K; the index found also
                    // addresses the value list because the two lists stay the same length and
                    // order.
                    var _index = keys.IndexOf(key);
                    if (_index >= 0)
                        return values[_index];
                }
                throw new KeyNotFoundException();
            }
            set
            {
                if (key == null)
                    throw new ArgumentNullException();
                // Both lists are allocated on the first write, so their pairing holds from the
                // start.
                if(keys == null)
                {
                    keys   = objectpool.collections.CollectionPool<List<K>, K>.Allocate();
                    values = objectpool.collections.CollectionPool<List<V>, V>.Allocate();
                }

                // An existing key is overwritten in place and keeps its position, while a new key
                // is appended. For example, setting a=1, b=2 and then a=3 leaves the order a, b
                // with a equal to 3.
                var _index = keys.IndexOf(key);
                if(_index >= 0)
                {
                    values[_index] = value;
                }
                else
                {
                    keys.Add(key);
                    values.Add(value);
                }
            }
        }

        /// <summary>
        ///     检索值(关于IDictionary)
        /// </summary>
        public object this[Object key]
        {
            get
            {
                if (key == null)
                    throw new ArgumentNullException();
                // Non-generic access casts the arguments to K and V, so a key or value of another
                // type throws InvalidCastException before any lookup.
                return this[(K)key];
            }

            set
            {
                if (key == null)
                    throw new ArgumentNullException();

                this[(K)key] = (V)value;
            }
        }

        /// <summary>
        ///     键集合
        /// </summary>
        public ICollection<K> Keys
        {
            get
            {
                return keys ?? new List<K>();
            }
        }

        /// <summary>
        ///     值集合
        /// </summary>
        public ICollection<V> Values
        {
            get
            {
                return values ?? new List<V>();
            }
        }

        /// <summary>
        ///     集合中元素个数
        /// </summary>
        public int Count
        {
            get
            {
                // Derived from the key list alone, since the value list always has the same
                // length.
                if (keys == null)
                    return 0;
                return keys.Count;
            }
        }

        /// <summary>
        ///     集合是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        ///     用于同步访问集合的方法
        /// </summary>
        public object SyncRoot
        {
            get
            {
                // The instance itself serves as the lock object for non-generic callers.
                return this;
            }
        }
        
        /// <summary>
        ///     返回键集合(关于IDictionary)
        /// </summary>
        ICollection IDictionary.Keys
        {
            get
            {
                return keys ?? new List<K>();
            }
        }

        /// <summary>
        ///     返回值集合(关于IDictionary)
        /// </summary>
        ICollection IDictionary.Values
        {
            get
            {
                return values ?? new List<V>();
            }
        }

        /// <summary>
        ///     向列表中添加元素
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public void Add(K key, V value)
        {
            // Same lazy allocation as the indexer setter, so Add works on a fresh or cleared
            // collection.
            if (keys == null)
            {
                keys   = objectpool.collections.CollectionPool<List<K>, K>.Allocate();
                values = objectpool.collections.CollectionPool<List<V>, V>.Allocate();
            }

            // Unlike the indexer, Add refuses an existing key. Each check scans the whole list, so
            // adding n entries costs O(n²) comparisons.
            if (keys.IndexOf(key) >= 0)
                throw new ArgumentException("An element with the same key already exists");
            keys.Add(key);
            values.Add(value);
        }

        /// <summary>
        ///     向列表中添加元素
        /// </summary>
        /// <param name="item">键值对</param>
        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        ///     向列表中添加元素(关于IDictionary)
        /// </summary>
        public void Add(Object key, Object value)
        {
            // Both arguments must already be K and V, and no conversion is attempted. A null value
            // fails the is test and is rejected as well.
            if (key is K && value is V)
                Add((K)key, (V)value);
            else
                throw new ArgumentException();
        }

        /// <summary>
        ///     清空集合中所有元素
        /// </summary>
        public void Clear()
        {
            // Passed by ref so the pool helper can clear the fields. Afterwards the null checks
            // elsewhere report the collection as empty, and the next write allocates fresh lists.
            objectpool.collections.CollectionPool<List<K>, K>.FreeAndNull(ref keys);
            objectpool.collections.CollectionPool<List<V>, V>.FreeAndNull(ref values);
        }

        /// <summary>
        ///     判断集合中是否包含某个元素
        /// </summary>
        /// <param name="item">对键值对</param>
        public bool Contains(KeyValuePair<K, V> item)
        {
            // A pair matches only when the key is found and the stored value Equals the given
            // value.
            if (keys == null || values == null) return false;
            var _index = keys.IndexOf(item.Key);
            if (_index >= 0)
            {
                if (values[_index].Equals(item.Value))
                    return true;
            }
            return false;
        }

        /// <summary>
        ///     判断集合中是否包含某个元素(关于IDictionary)
        /// </summary>
        /// <param name="key">键</param>
        public bool Contains(object key)
        {
            // Dispatches on the argument's runtime type: a K is treated as a key, a KeyValuePair
            // as a whole entry, and anything else throws ArgumentException.
            if (key is K) return ContainsKey((K)key);
            if (key is KeyValuePair<K, V>) return Contains((KeyValuePair<K, V>)key);
            throw new ArgumentException();
        }

        /// <summary>
        ///     判断集合中是否包含某个键
        /// </summary>
        /// <param name="key">键</param>
        public bool ContainsKey(K key)
        {
            if (keys == null || values == null) return false;
            if (keys.IndexOf(key) >= 0) return true;
            return false;
        }

        /// <summary>
        ///     拷贝集合到某个数组中
        /// </summary>
        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            if (array == null) throw new ArgumentNullException();
            if (arrayIndex < 0) throw new ArgumentOutOfRangeException();
            if (keys == null) return;
            // For example, 3 entries copied at index 2 need an array of length at least 5, so a
            // 4-slot array throws ArgumentException before anything is written.
            if (keys.Count + arrayIndex > array.Length) throw new ArgumentException();
            var counter = arrayIndex;
            // Entries are written in insertion order, starting at arrayIndex.
            for (var item = 0; item < keys.Count; item++)
            {
                array[counter] = new KeyValuePair<K, V>(keys[item], values[item]);
                counter++;
            }
        }

        /// <summary>
        ///     拷贝集合到某个数组中(关于IDictionary)
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (array == null) throw new ArgumentNullException();
            if (index < 0) throw new ArgumentOutOfRangeException();
            if (keys == null) return;
            if (keys.Count + index > array.Length) throw new ArgumentException();
            var counter = index;
            for (int item = 0; item < keys.Count; item++)
            {
                // SetValue boxes each pair, so the array's element type must accept
                // KeyValuePair<K, V> or SetValue throws.
                array.SetValue(new KeyValuePair<K, V>(keys[item], values[item]), counter);
                counter++;
            }
        }

        /// <summary>
        ///     获取枚举器
        /// </summary>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        ///     (序列化接口)序列化到字节流
        /// </summary>
        public COctetsStream Marshal(COctetsStream os)
        {
            // The layout is a compact count, then each entry's key encoding followed by its value
            // encoding, in insertion order. For example, {"a": 1} with string keys and int values
            // gives count 1, the string "a", then int 1.
            os.PushBackCompactUint32((uint)Count);
            // Each key and value is encoded by its own runtime type through the private helper.
            foreach(var _k in this)
            {
                Marshal(os, _k.Key);
                Marshal(os, _k.Value);
            }
            return os;
        }

        /// <summary>
        ///     从哈希中远端一个元素
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>删除是否成功</returns>
        public bool Remove(K key)
        {
            if (keys == null) return false;
            var _index = keys.IndexOf(key);
            if (_index >= 0)
            {
                // Both lists drop the same index to keep the pairing, and later entries shift down
                // one slot with their order kept.
                keys.RemoveAt(_index);
                values.RemoveAt(_index);
                return true;
            }
            else return false;
        }

        /// <summary>
        ///     从哈希中远端一个元素
        /// </summary>
        /// <param name="item">键值对</param>
        /// <returns>是否删除成功</returns>
        public bool Remove(KeyValuePair<K, V> item)
        {
            if (keys == null) return false;
            var _index = keys.IndexOf(item.Key);
            if (_index >= 0)
            {
                // The entry is removed only when the stored value also Equals the given one. A key
                // match with a different value leaves the collection unchanged and returns false.
                if (values[_index].Equals(item.Value))
                {
                    keys.RemoveAt(_index);
                    values.RemoveAt(_index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     从哈希中远端一个元素
        /// </summary>
        /// <param name="key">键</param>
        public void Remove(Object key)
        {
            // An argument that is not a K is ignored without throwing.
            if (key is K) Remove((K)key);
        }

        /// <summary>
        ///     通过key获取Value
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns>检索是否成功</returns>
        public bool TryGetValue(K key, out V value)
        {
            // The out parameter must be set on every path, so each miss yields default(V).
            if (keys == null)
            {
                value = default(V);
                return false;
            }
            var _index = keys.IndexOf(key);
            if(_index >= 0)
            {
                value = values[_index];
                return true;
            }
            else
            {
                value = default(V);
                return false;
            }
        }

        /// <summary>
        ///     (序列化接口)从一个字节流中反序列化
        /// </summary>
        public COctetsStream UnMarshal(COctetsStream os)
        {
            // Existing content is dropped first, so the result holds only what the stream
            // contains.
            Clear();
            uint _count = 0;
            os.PopFrontCompactUint32(ref _count);
            var _ktype = typeof(K);
            var _vtype = typeof(V);
            for(uint i = 0; i < _count; i++)
            {
                // These instances give the helper a runtime type to dispatch on and, for container
                // types, an object to fill.
                var _key = _CreateInstance(_ktype);
                var _val = _CreateInstance(_vtype);
                UnMarshal(os, ref _key);
                UnMarshal(os, ref _val);
                // This goes through the object overload of Add, which type-checks and then calls
                // the generic Add, so a key repeated in the stream throws ArgumentException.
                Add(_key, _val);
            }
            return os;
        }

        /// <summary>
        ///     获取枚举器(关于IEnumerable)
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        ///     获取枚举器(关于IDictionary)
        /// </summary>
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return new Enumerator(this, true);
        }

        #region 枚举器
        /// <summary>
        ///     枚举器
        /// </summary>
        public partial struct Enumerator
            : IEnumerator
            , IDisposable
            , IEnumerator<KeyValuePair<K, V>>
            , IDictionaryEnumerator
        {
            public Enumerator(ListDictionary<K, V> dict, bool asEntry = false)
            {
                // The enumerator starts before the first element, and Current holds the default
                // pair until MoveNext succeeds.
                i = -1;
                this.dict = dict;
                current = default(KeyValuePair<K, V>);
                // Handed out as an IDictionaryEnumerator, it gives DictionaryEntry items.
                this.asEntry = asEntry;
            }

            /// <summary>
            ///     获取当前键值对
            /// </summary>
            public KeyValuePair<K, V> Current
            {
                get
                {
                    return current;
                }
            }

            /// <summary>
            ///     获取当前哈希项
            /// </summary>
            public DictionaryEntry Entry
            {
                get
                {
                    // Entry, Key and Value are all built from the cached current pair.
                    return new DictionaryEntry(Current.Key, Current.Value);
                }
            }

            /// <summary>
            ///     获取当前键
            /// </summary>
            public Object Key
            {
                get
                {
                    return Current.Key;
                }
            }

            /// <summary>
            ///     获取当前值
            /// </summary>
            public Object Value
            {
                get
                {
                    return Current.Value;
                }
            }

            /// <summary>
            ///     返回当前元素(关于IEnumerator)
            /// </summary>
            Object IEnumerator.Current
            {
                get
                {
                    return asEntry ? (Object)Entry : Current;
                }
            }

            /// <summary>
            ///     释放与集合相关的一切资源
            /// </summary>
            public void Dispose()
            {
                dict = null;
                i = 0;
            }

            /// <summary>
            ///     尝试将枚举数推进到列表中的下一个元素
            /// </summary>
            /// <returns>操作是否成功</returns>
            public bool MoveNext()
            {
                // Advances first, then checks against the collection's Count, and builds the pair
                // from the same index of both lists.
                i++;
                if (i < dict.Count)
                {
                    current = new KeyValuePair<K, V>(dict.keys[i], dict.values[i]);
                    return true;
                }
                else return false;
            }

            /// <summary>
            ///     初始化原始位置
            /// </summary>
            public void Reset()
            {
                // Returns to before the first element, so the next MoveNext yields the first entry
                // again.
                i = -1;
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        ///     序列化对象
        /// </summary>
        /// <param name="os">序列化流</param>
        /// <param name="pData">待序列化对象</param>
        private COctetsStream Marshal(COctetsStream os, object pData)
        {
            // The encoding is chosen by the exact runtime type, not the declared one. pData must
            // therefore be non-null, since GetType on null throws NullReferenceException.
            var _type = pData.GetType();

            if(_type == typeof(string)) { os.Marshal(pData as string); return os; }
            if(_type == typeof(bool)) { os.Marshal((bool)pData); return os; }
            if(_type == typeof(byte)) { os.Marshal((byte)pData); return os; }
            if(_type == typeof(sbyte)) { os.Marshal((sbyte)pData); return os; }
            if(_type == typeof(short)) { os.Marshal((short)pData); return os; }
            if(_type == typeof(ushort)) { os.Marshal((ushort)pData); return os; }
            if(_type == typeof(int)) { os.Marshal((int)pData); return os; }
            if(_type == typeof(uint)) { os.Marshal((uint)pData); return os; }
            if(_type == typeof(long)) { os.Marshal((long)pData); return os; }
            if(_type == typeof(ulong)) { os.Marshal((ulong)pData); return os; }
            if(_type == typeof(float)) { os.Marshal((float)pData); return os; }
            if(_type == typeof(double)) { os.Marshal((double)pData); return os; }
            // Enums are written as int, and the unboxing cast requires an enum whose underlying
            // type is int.
            if (_type.IsEnum) { os.Marshal((int)pData); return os; }
            // Interfaces are looked up by name, in order: IList, then IDictionary, then
            // IMarshallable. A type that implements both IDictionary and IMarshallable is written
            // through the dictionary branch. CData matches only as a direct base type.
            if (_type.GetInterface("IList") != null)
            {
                var _list = pData as IList;
                // Writes the count, then each element through the same dispatch, so
                // List<List<int>> produces nested counts.
                os.PushBackCompactUint32((uint)_list.Count);
                foreach(var _item in _list)
                    Marshal(os, _item);
            }
            else if (_type.GetInterface("IDictionary") != null)
            {
                var _dict = pData as IDictionary;
                os.PushBackCompactUint32((uint)_dict.Count);
                foreach(var _k in _dict)
                {
                    // Each enumerated item is cast to DictionaryEntry before its key and value are
                    // written recursively.
                    DictionaryEntry _item = (DictionaryEntry)_k;
                    Marshal(os, _item.Key);
                    Marshal(os, _item.Value);
                }
            }
            else if (_type.BaseType == typeof(CData)) os.Marshal(pData as CData);
            else if (_type.GetInterface("IMarshallable") != null) (pData as IMarshallable).Marshal(os);
            else if (_type == typeof(COctets)) os.Marshal(pData as COctets);
            else if(_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(SortedSet<>))
                 throw new Exception("SortedSet is not supported yet!");
            else throw new Exception(string.Format("Unsupported type: {0}", _type));
            return os;
        }

        /// <summary>
        ///     反序列化对象
        /// </summary>
        /// <param name="os">序列化流</param>
        /// <param name="pData">保存数据的对象</param>
        private COctetsStream UnMarshal<T>(COctetsStream os, ref T pData)
        {
            // pData must be a non-null instance of the target runtime type, because that type
            // selects the decoding path.
            var _type = pData.GetType();
            
            // Scalars replace pData outright, and the value is routed through object because T is
            // generic.
            if(_type == typeof(string)) { pData = (T)(Object)os.UnMarshalString(); return os; }
            if(_type == typeof(bool)) { pData = (T)(Object)os.UnMarshalBoolean(); return os; }
            // ChangeType yields a boxed value of _type, which is then cast to T.
            if(_type == typeof(byte)) { pData = (T)Convert.ChangeType(os.UnMarshalByte(), _type); return os; }
            if(_type == typeof(sbyte)) { pData = (T)Convert.ChangeType(os.UnMarshalSByte(), _type); return os; }
            if(_type == typeof(short)) { pData = (T)Convert.ChangeType(os.UnMarshalInt16(), _type); return os; }
            if(_type == typeof(ushort)) { pData = (T)Convert.ChangeType(os.UnMarshalUInt16(), _type); return os; }
            if(_type == typeof(int)) { pData = (T)Convert.ChangeType(os.UnMarshalInt32(), _type); return os; }
            if(_type == typeof(uint)) { pData = (T)Convert.ChangeType(os.UnMarshalUInt32(), _type); return os; }
            if(_type == typeof(long)) { pData = (T)Convert.ChangeType(os.UnMarshalInt64(), _type); return os; }
            if(_type == typeof(ulong)) { pData = (T)Convert.ChangeType(os.UnMarshalUInt64(), _type); return os; }
            if(_type == typeof(float)) { pData = (T)Convert.ChangeType(os.UnMarshalSingle(), _type); return os; }
            if(_type == typeof(double)) { pData = (T)Convert.ChangeType(os.UnMarshalDouble(), _type); return os; }
            // Reads an int and maps it onto the enum type with Enum.ToObject, mirroring the int
            // encoding in Marshal.
            if (_type.IsEnum) { pData = (T)Convert.ChangeType(Enum.ToObject(_type, os.UnMarshalInt32()), _type); return os; }
            if(_type.GetInterface("IList") != null)
            {
                var _list = pData as IList;
                // The passed list is emptied and then filled in place, so the caller's instance
                // receives the result.
                _list.Clear();
                uint _count = 0;
                os.PopFrontCompactUint32(ref _count);
                // The element type comes from the first generic argument. For example, List<uint>
                // gives uint, and each element is decoded into a fresh instance of that type.
                var _valType = _type.GetGenericArguments()[0];
                for(uint i = 0; i < _count; i++)
                {
                    var _obj = _CreateInstance(_valType);
                    UnMarshal(os, ref _obj);
                    _list.Add(_obj);
                }
            }
            else if (_type.GetInterface("IDictionary") != null)
            {
                var _dict = pData as IDictionary;
                _dict.Clear();
                uint _count = 0;
                os.PopFrontCompactUint32(ref _count);
                // Key and value types come from the first and second generic arguments. For
                // example, Dictionary<int, string> decodes int keys and string values.
                var _keyType = _type.GetGenericArguments()[0];
                var _valType = _type.GetGenericArguments()[1];
                for(uint i = 0; i < _count; i++)
                {
                    var _k = _CreateInstance(_keyType);
                    var _v = _CreateInstance(_valType);
                    UnMarshal(os, ref _k);
                    UnMarshal(os, ref _v);
                    // A key repeated in the stream is handled by the target dictionary's own Add.
                    _dict.Add(_k, _v);
                }
            }
            else if (_type.BaseType == typeof(CData)) (pData as CData).UnMarshal(os);
            else if (_type.GetInterface("IMarshallable") != null) (pData as IMarshallable).UnMarshal(os);
            else if (_type == typeof(COctets)) os.UnMarshal(pData as COctets);
            else if(_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(SortedSet<>))
                 throw new Exception("SortedSet is not supported yet!");
            else throw new Exception(string.Format("Unsupported type: {0}", _type));
            return os;
        }

        /// <summary>
        ///     创建类型实例
        /// </summary>
        private static object _CreateInstance(Type type)
        {
            // string has no parameterless constructor for Activator, so an empty string supplies
            // the string runtime type for dispatch.
            if(type == typeof(string)) return "";
            return Activator.CreateInstance(type);
        }
        #endregion
    }
}
#endregion
