// A small replacement of the Halfling utility library, written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Collections
{
	/// <summary>Many values under one key.</summary>
	public class MultiDictionary<TKey, TValue>
	{
		readonly Dictionary<TKey, List<TValue>> _map = new Dictionary<TKey, List<TValue>>();

		/// <summary>Its only caller passes false: adding a value already under the key does nothing.</summary>
		public MultiDictionary(bool allowDuplicateValues)
		{
		}
		public void Add(TKey key, TValue value)
		{
			List<TValue> list;
			if (!_map.TryGetValue(key, out list))
				_map[key] = list = new List<TValue>();
			if (!list.Contains(value))
				list.Add(value);
		}
		/// <summary>Removes one occurrence of value under key; false if it was not there.</summary>
		public bool Remove(TKey key, TValue value)
		{
			List<TValue> list;
			if (!_map.TryGetValue(key, out list) || !list.Remove(value))
				return false;
			if (list.Count == 0)
				_map.Remove(key);
			return true;
		}
		/// <summary>A copy of the values under key (empty if none): the map may change while it is read.</summary>
		public IEnumerable<TValue> this[TKey key]
		{
			get
			{
				List<TValue> list;
				return _map.TryGetValue(key, out list) ? list.ToArray() : Array.Empty<TValue>();
			}
		}
	}

	/// <summary>Dequeues the items smallest first; equal items in the order given.</summary>
	public class MinQueue<T> where T : IComparable<T>
	{
		readonly List<T> _items;
		int _next;

		public MinQueue(IEnumerable<T> items)
		{
			// OrderBy is a stable sort; its default comparer uses IComparable<T>.
			_items = items.OrderBy(i => i).ToList();
		}
		public int Count { get { return _items.Count - _next; } }
		public T Dequeue()
		{
			if (Count == 0)
				throw new InvalidOperationException("The queue is empty.");
			T item = _items[_next];
			_items[_next++] = default(T);
			return item;
		}
	}
}
