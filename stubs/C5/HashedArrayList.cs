// Replacement for the C5 collections library (not served by any registry): HashedArrayList<T>, an
// indexed list that holds each item at most once and answers membership through a hash set.
using System;
using System.Collections;
using System.Collections.Generic;

namespace C5
{
	public class HashedArrayList<T> : IList<T>, IList
	{
		private readonly List<T> _Items = new List<T>();
		private readonly HashSet<T> _Set = new HashSet<T>();

		public int Count => _Items.Count;
		public bool IsReadOnly => false;

		public T this[int index]
		{
			get => _Items[index];
			set
			{
				T old = _Items[index];
				if (EqualityComparer<T>.Default.Equals(old, value))
				{
					_Items[index] = value;
					return;
				}
				if (_Set.Contains(value))
					throw new ArgumentException("Item already in the list");
				_Set.Remove(old);
				_Set.Add(value);
				_Items[index] = value;
			}
		}

		/// <summary>Appends the item unless it is already present; returns whether it was added.</summary>
		public bool Add(T item)
		{
			if (!_Set.Add(item))
				return false;
			_Items.Add(item);
			return true;
		}

		void ICollection<T>.Add(T item) => Add(item);

		public void Insert(int index, T item)
		{
			if (_Set.Contains(item))
				throw new ArgumentException("Item already in the list");
			_Items.Insert(index, item);
			_Set.Add(item);
		}

		public bool Contains(T item) => _Set.Contains(item);

		/// <summary>Index of the item, or a negative number (~Count) when it is not present.</summary>
		public int IndexOf(T item) => _Set.Contains(item) ? _Items.IndexOf(item) : ~_Items.Count;

		public bool Remove(T item)
		{
			if (!_Set.Remove(item))
				return false;
			_Items.Remove(item);
			return true;
		}

		public void RemoveAt(int index)
		{
			_Set.Remove(_Items[index]);
			_Items.RemoveAt(index);
		}

		public void Clear()
		{
			_Items.Clear();
			_Set.Clear();
		}

		// The non-generic list view, used by readers and writers that fill or walk any IList.
		object IList.this[int index] { get => this[index]; set => this[index] = (T)value; }
		bool IList.IsFixedSize => false;
		bool ICollection.IsSynchronized => false;
		object ICollection.SyncRoot => _Items;
		int IList.Add(object value) => Add((T)value) ? _Items.Count - 1 : -1;
		bool IList.Contains(object value) => value is T t && Contains(t);
		int IList.IndexOf(object value) => value is T t ? _Items.IndexOf(t) : -1;
		void IList.Insert(int index, object value) => Insert(index, (T)value);
		void IList.Remove(object value) { if (value is T t) Remove(t); }
		void ICollection.CopyTo(Array array, int index) => ((ICollection)_Items).CopyTo(array, index);

		public void CopyTo(T[] array, int arrayIndex) => _Items.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => _Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => _Items.GetEnumerator();
	}
}
