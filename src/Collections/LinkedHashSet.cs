/*
 * Keeps distinct items and enumerates them in insertion order. The dictionary finds an item's node
 * in the linked list, and the list holds the order. Add, Remove and Clear change both together, so
 * each stored item has exactly one node.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Collections
{
	public class LinkedHashSet<T>: ICollection<T>
	{
		private readonly Dictionary<T, LinkedListNode<T>> dictionary;
		private readonly LinkedList<T> list;
		
		public LinkedHashSet(): this(EqualityComparer<T>.Default)
		{
		}
		
		
		public LinkedHashSet(IEqualityComparer<T> comparer)
		{
			dictionary = new Dictionary<T, LinkedListNode<T>>(comparer);
			list = new LinkedList<T>();
		}
		
		
		/// <summary>
		/// ICollection&lt;T&gt;.Add returns void, so it forwards to the bool Add and drops its
		/// result.
		/// </summary>
		void ICollection<T>.Add(T item)
		{
			Add(item);
		}
		
		
		public void Clear()
		{
			list.Clear();
			dictionary.Clear();
		}
		
		
		public bool Remove(T item)
		{
			LinkedListNode<T> node;
			if(dictionary.TryGetValue(item, out node))
			{
				dictionary.Remove(item);
				list.Remove(node);
				return true;
			}
			
			return false;
		}
		
		
		public IEnumerator<T> GetEnumerator()
		{
			return list.GetEnumerator();
		}
		
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		
		public bool Contains(T item)
		{
			return dictionary.ContainsKey(item);
		}
		
		
		public void CopyTo(T[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}
		
		
		public bool Add(T item)
		{
			// A duplicate, as judged by the comparer, is ignored and keeps its original position.
			if(dictionary.ContainsKey(item))
			{
				return false;
			}
			
			var node = list.AddLast(item);
			dictionary.Add(item, node);
			return true;
		}
		
		
		public int Count
		{
			get
			{
				return dictionary.Count;
			}
		}
		
		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
	}
}
