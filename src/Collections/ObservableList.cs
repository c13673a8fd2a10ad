/*
 * Wraps a List<T> and routes each insertion and removal through a before-notification, the list
 * change and an after-notification, all bracketed by OnChanging and OnChanged. Each notification
 * goes first to the base class override, then to the ItemAdded, ItemRemoved, BeforeItemAdded or
 * BeforeItemRemoved subscribers, with the item and its index. Add reaches the list through
 * AddItem, and Clear and Remove reach it through RemoveItem and RemoveAt, so they report the same
 * indexed notifications as Insert and RemoveAt. Lookups, Count, CopyTo and the indexer use the
 * inner list directly and raise nothing. GetSafeEnumerator returns an enumerator that listens to
 * the list's own events to keep its position valid while items are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Collections
{
	public class ObservableList<T> : ObservableCollection<T>, IList<T>
	{
		IndexedListItemDelegate<T> itemAdded;
		IndexedListItemDelegate<T> itemRemoved;
		IndexedListItemDelegate<T> beforeItemAdded;
		IndexedListItemDelegate<T> beforeItemRemoved;
		
		/// <summary>
		/// Set whenever a Changing or Changed handler is added, and recomputed from both delegates
		/// whenever one is removed; OnChanging and OnChanged fire only while it is set.
		/// </summary>
		bool raiseChange;
		Action changingEvent;
		Action changedEvent;
		/// <summary>
		/// Holds the items; the four constructors differ only in how they create it and whether
		/// they pass an observer to the base.
		/// </summary>
		List<T> list;
		
		public ObservableList()
		{
			raiseChange = false;
			list = new List<T>();
		}

		public ObservableList(ICollectionObserver<T> observer) : base(observer)
		{
			raiseChange = false;
			list = new List<T>();
		}

		public ObservableList(int capacity)
		{
			raiseChange = false;
			list = new List<T>(capacity);
		}

		/// <summary>
		/// Copies the given items without raising any notification; a null collection throws from
		/// the List&lt;T&gt; constructor.
		/// </summary>
		public ObservableList(IEnumerable<T> collection)
		{
			raiseChange = false;
			list = new List<T>(collection);
		}
		
		
		public int IndexOf(T item)
		{
			return list.IndexOf(item);
		}

		public int IndexOf(T item, int startIndex)
		{
			return list.IndexOf(item, startIndex);
		}

		public int IndexOf(T item, int startIndex, int count)
		{
			return list.IndexOf(item, startIndex, count);
		}

		public int LastIndexOf(T item)
		{
			return list.LastIndexOf(item);
		}

		public int LastIndexOf(T item, int startIndex)
		{
			return list.LastIndexOf(item, startIndex);
		}

		public int LastIndexOf(T item, int startIndex, int count)
		{
			return list.LastIndexOf(item, startIndex, count);
		}

		public int FindIndex(Predicate<T> predicate)
		{
			return list.FindIndex(predicate);
		}

		public int FindIndex(int startIndex, Predicate<T> predicate)
		{
			return list.FindIndex(startIndex, predicate);
		}

		public int FindIndex(int startIndex, int count, Predicate<T> predicate)
		{
			return list.FindIndex(startIndex, count, predicate);
		}

		public int FindLastIndex(Predicate<T> predicate)
		{
			return list.FindLastIndex(predicate);
		}

		public int FindLastIndex(int startIndex, Predicate<T> predicate)
		{
			return list.FindLastIndex(startIndex, predicate);
		}

		public int FindLastIndex(int startIndex, int count, Predicate<T> predicate)
		{
			return list.FindLastIndex(startIndex, count, predicate);
		}
		
		/// <summary>
		/// Changing and BeforeItemAdded run before list.Insert checks the index, so an index
		/// outside 0..Count throws only after those handlers have run, and neither ItemAdded nor
		/// Changed follows.
		/// </summary>
		public void Insert(int index, T item)
		{
			OnChanging();
									
			OnBeforeItemAdded(item, index);
			list.Insert(index, item);
			OnItemAdded(item, index);
			OnChanged();
		}

		/// <summary>
		/// Reading the item first makes an out-of-range index throw before any notification; both
		/// removal notifications receive that item and the index it occupied.
		/// </summary>
		public void RemoveAt(int index)
		{
			T item = list[index];
			
			OnChanging();
									
			OnBeforeItemRemoved(item, index);			
			list.RemoveAt(index);
			OnItemRemoved(item, index);
			OnChanged();
		}

		public T this[int index] {
			get { return list[index]; }
			set { list[index] = value; }
		}

		        
        public void Add(T item)
		{
			OnChanging();
			AddItem(item);
			OnChanged();
		}

        /// <summary>
        /// An empty list raises nothing. Items are removed one by one from a snapshot, and
        /// RemoveItem looks each value up again, so with [a, b, a] all three removals report index
        /// 0. Each removal goes through RemoveAt, which raises its own Changing and Changed inside
        /// the outer pair.
        /// </summary>
        public void Clear()
        {
			if (list.Any())
			{
				OnChanging();
				foreach (var value in list.ToArray())
					RemoveItem(value);
				OnChanged();
			}
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
			list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        bool ICollection<T>.IsReadOnly {
			get { return false; }
		}

        /// <summary>
        /// Returns false with no notification when the item is absent; otherwise only the first
        /// equal item is removed, and RemoveAt raises its own Changing and Changed inside this
        /// pair.
        /// </summary>
        public bool Remove(T item)
		{
			if (list.Contains(item))
			{
				OnChanging();
				RemoveItem(item);
				OnChanged();
				return true;
			}
			return false;
        }

        /// <summary>
        /// The List&lt;T&gt; enumerator throws once the list changes during enumeration;
        /// GetSafeEnumerator tolerates removals.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
			return list.GetEnumerator();
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
			return list.GetEnumerator();
        }
        		
        bool RemoveItem(T item)
		{
            int i = list.IndexOf(item);
			
            if (i != -1)
            {
				RemoveAt(i);
				return true;
			}
			return false;
		}
		
		bool AddItem(T item)
		{
			// The before-notification gets the slot the item will take, as the after-notification
			// does.
			OnBeforeItemAdded(item, list.Count);
			list.Add(item);
			// With three items before the add, Count is now 4 and the reported index is 3, the
			// same slot the before-notification was given.
			OnItemAdded(item, list.Count - 1);
			return true;
		}	
		
		/// <summary>
		/// The base override runs before the ItemAdded subscribers, and the other three
		/// notification overrides keep the same order.
		/// </summary>
		protected override void OnItemAdded(T item, int index)
		{
			base.OnItemAdded(item, index);
			if (itemAdded != null)
				itemAdded(new IndexedListItemArgs<T> { Item = item, Index = index });
		}

		protected override void OnItemRemoved(T item, int index)
		{
			base.OnItemRemoved(item, index);
			if (itemRemoved != null)
				itemRemoved(new IndexedListItemArgs<T> { Item = item, Index = index });
		}
		
		protected override void OnBeforeItemAdded(T item, int index)
		{
			base.OnBeforeItemAdded(item, index);
			if (beforeItemAdded != null)
				beforeItemAdded(new IndexedListItemArgs<T> { Item = item, Index = index });
		}

		protected override void OnBeforeItemRemoved(T item, int index)
		{
			base.OnBeforeItemRemoved(item, index);
			if (beforeItemRemoved != null)
				beforeItemRemoved(new IndexedListItemArgs<T> { Item = item, Index = index });
		}
				
		protected virtual void OnChanging()
		{
			if (raiseChange && changingEvent != null)
				changingEvent();
		}
		
		protected virtual void OnChanged()
		{
			if (raiseChange && changedEvent != null)
				changedEvent();
		}
				
		public event IndexedListItemDelegate<T> ItemAdded
		{
			add { itemAdded += value; }
			remove { itemAdded -= value; }
		}

		public event IndexedListItemDelegate<T> ItemRemoved
		{
			add { itemRemoved += value; }
			remove { itemRemoved -= value; }
		}

		public event IndexedListItemDelegate<T> BeforeItemAdded
		{
			add { beforeItemAdded += value; }
			remove { beforeItemAdded -= value; }
		}

		public event IndexedListItemDelegate<T> BeforeItemRemoved
		{
			add { beforeItemRemoved += value; }
			remove { beforeItemRemoved -= value; }
		}
		
		/// <summary>
		/// Adding a handler sets raiseChange; removing one clears it only when neither Changing nor
		/// Changed has a handler left.
		/// </summary>
		public event Action Changing {
			add {
				changingEvent += value;
				raiseChange = true;
			}
			remove
			{
				changingEvent -= value;
				raiseChange = changingEvent != null || changedEvent != null;
			}
		}
		
		public event Action Changed {
			add {
				changedEvent += value;
				raiseChange = true;
			}
			remove
			{
				changedEvent -= value;
				raiseChange = changingEvent != null || changedEvent != null;
			}
		}

		public IEnumerator<T> GetSafeEnumerator()
		{
			return new SafeEnumerator(this);
		}
		
		/// <summary>
		/// Walks the list by index instead of using the List&lt;T&gt; enumerator, so removals
		/// during enumeration are allowed. Its handlers stay attached to the list from construction
		/// until Dispose, which foreach calls when the loop ends.
		/// </summary>
		class SafeEnumerator : IEnumerator<T>
        {
			/// <summary>
			/// Position of Current; it is -1 before the first MoveNext, where reading Current
			/// throws from the list indexer.
			/// </summary>
			public int index;
			ObservableList<T> list;
			
			public SafeEnumerator(ObservableList<T> list)
			{
				index = -1;			
				this.list = list;			
				list.BeforeItemAdded += ListBeforeItemAdded;
				list.ItemRemoved += ListItemRemoved;
			}
			
			void ListBeforeItemAdded(IndexedListItemArgs<T> e)
			{
				// An insertion at or before the current position would make the next MoveNext skip
				// or repeat an item, so it is rejected before the list changes; insertions after the
				// position are allowed.
				if (e.Index <= index)
					throw new InvalidOperationException("Item added to list before an active enumerator position.");
			}

			/// <summary>
			/// Moves the position back when the removed slot is at or before it, so the next
			/// MoveNext lands on the item that followed. With index 2, removing index 1 or 2 sets
			/// index to 1, and MoveNext then yields the item that was at 3.
			/// </summary>
			void ListItemRemoved(IndexedListItemArgs<T> e)
			{
				if (e.Index <= index)
					index--;
			}
			
			public T Current {
				get { return list[index]; } 
			}

			public void Dispose()
			{
				list.BeforeItemAdded -= ListBeforeItemAdded;
				list.ItemRemoved -= ListItemRemoved;
			}

			object System.Collections.IEnumerator.Current {
				get { return Current; } 
			}

			/// <summary>
			/// Count is read on every call, so items inserted after the current position are still
			/// visited.
			/// </summary>
			public bool MoveNext()
			{
				index++;
				return index < list.Count;
			}

			public void Reset()
			{
				index = -1;
			}
        }
	}
	
	/// <summary>
	/// Passed by value, so a handler that changes Item or Index alters only its own copy.
	/// </summary>
	public struct IndexedListItemArgs<T>
	{
		public T Item;
		public int Index;

		public IndexedListItemArgs(T item, int index)
		{
			Item = item;
			Index = index;
		}
	}
}
