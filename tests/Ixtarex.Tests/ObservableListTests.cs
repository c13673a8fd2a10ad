/*
 * Tests an observable list through per-item before and after events, a registered observer and the
 * coarser Changing and Changed events. Logs are built as text so whole call sequences can be
 * compared to one expected array. Further tests cover the list and search members and an
 * enumerator that tolerates some edits while it runs.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Collections;
using Xunit;

namespace Ixtarex.Tests
{
	public class ObservableListTests
	{
		/// <summary>
		/// Writes the same text format as Record so both logs can match one expected array.
		/// </summary>
		class Observer : ICollectionObserver<string>
		{
			public List<string> Calls = new List<string>();
			public void OnItemAdded(ObservableCollection<string> sender, string item, int index) { Calls.Add("added " + item + " " + index); }
			public void OnItemRemoved(ObservableCollection<string> sender, string item, int index) { Calls.Add("removed " + item + " " + index); }
			public void OnBeforeItemAdded(ObservableCollection<string> sender, string item, int index) { Calls.Add("adding " + item + " " + index); }
			public void OnBeforeItemRemoved(ObservableCollection<string> sender, string item, int index) { Calls.Add("removing " + item + " " + index); }
		}

		static List<string> Record(ObservableList<string> list)
		{
			var calls = new List<string>();
			list.BeforeItemAdded += e => calls.Add("adding " + e.Item + " " + e.Index);
			list.ItemAdded += e => calls.Add("added " + e.Item + " " + e.Index);
			list.BeforeItemRemoved += e => calls.Add("removing " + e.Item + " " + e.Index);
			list.ItemRemoved += e => calls.Add("removed " + e.Item + " " + e.Index);
			return calls;
		}

		[Fact]
		public void ItemNotificationsReachEventsAndObserver()
		{
			var observer = new Observer();
			var list = new ObservableList<string>(observer);
			var calls = Record(list);

			list.Add("a");
			list.Insert(0, "b");
			list.Add("c");
			list.RemoveAt(1);
			Assert.True(list.Remove("c"));
			list.Clear();

			// Trace: a at 0; b inserted at 0 pushes a to 1; c appended at 2; RemoveAt(1) takes a;
			// c is then at 1; Clear removes the last item b at 0. Each before event precedes its
			// after event.
			var expected = new[] {
				"adding a 0", "added a 0",
				"adding b 0", "added b 0",
				"adding c 2", "added c 2",
				"removing a 1", "removed a 1",
				"removing c 1", "removed c 1",
				"removing b 0", "removed b 0",
			};
			Assert.Equal(expected, calls);
			Assert.Equal(expected, observer.Calls);

			// A rejected index raises no notification.
			Assert.Throws<ArgumentOutOfRangeException>(() => list.RemoveAt(0));
			Assert.Equal(expected.Length, calls.Count);
		}

		[Fact]
		public void ChangingAndChangedWrapEachChangeWhileHandled()
		{
			var list = new ObservableList<string>();
			var calls = new List<string>();
			list.Add("x");
			Action changing = () => calls.Add("changing");
			Action changed = () => calls.Add("changed");
			list.Changing += changing;
			list.Changed += changed;

			list.Insert(1, "b");
			Assert.Equal(new[] { "changing", "changed" }, calls);
			calls.Clear();
			list.Add("c");
			list.RemoveAt(0);
			Assert.Equal(new[] { "changing", "changed", "changing", "changed" }, calls);

			calls.Clear();
			list.Clear();
			// Clearing two items nests a Changing and Changed pair per removal inside one outer
			// pair; clearing an empty list raises nothing.
			Assert.Equal(new[] { "changing", "changing", "changed", "changing", "changed", "changed" }, calls);
			calls.Clear();
			list.Clear();
			Assert.Empty(calls);

			list.Changing -= changing;
			list.Add("d");
			// Changed still fires with no Changing handler attached.
			Assert.Equal(new[] { "changed" }, calls);
			list.Changed -= changed;
			list.Add("e");
			Assert.Single(calls);
		}

		[Fact]
		public void WorksAsAList()
		{
			IList<string> list = new ObservableList<string>(new[] { "a", "b", "a", "c" });
			list[1] = "B";
			Assert.Equal("B", list[1]);
			Assert.Equal(4, list.Count);
			Assert.False(list.IsReadOnly);
			Assert.True(list.Contains("c"));
			Assert.False(list.Remove("zz"));
			Assert.Equal(4, list.Count);
			Assert.True(list.Remove("c"));
			Assert.Equal(new[] { "a", "B", "a" }, list);
			var array = new string[3];
			list.CopyTo(array, 0);
			Assert.Equal(new[] { "a", "B", "a" }, array);

			var observable = new ObservableList<int>(new[] { 1, 2, 3, 1, 2, 3 });
			Assert.Equal(0, observable.IndexOf(1));
			Assert.Equal(3, observable.IndexOf(1, 1));
			// The count overloads search a window: indices 1 and 2 hold 2 and 3, so 1 is not
			// found.
			Assert.Equal(-1, observable.IndexOf(1, 1, 2));
			Assert.Equal(3, observable.LastIndexOf(1));
			Assert.Equal(0, observable.LastIndexOf(1, 2));
			// LastIndexOf(1, 2, 2) scans indices 2 down to 1, holding 3 and 2, so it gives -1.
			Assert.Equal(-1, observable.LastIndexOf(1, 2, 2));
			Assert.Equal(1, observable.FindIndex(i => i == 2));
			Assert.Equal(4, observable.FindIndex(2, i => i == 2));
			Assert.Equal(-1, observable.FindIndex(2, 2, i => i == 2));
			Assert.Equal(4, observable.FindLastIndex(i => i == 2));
			// Searching back from index 3 passes 1 and 3 before finding 2 at index 1.
			Assert.Equal(1, observable.FindLastIndex(3, i => i == 2));
			Assert.Equal(-1, observable.FindLastIndex(3, 2, i => i == 2));
		}

		[Fact]
		public void SafeEnumeratorSurvivesRemovalsAndRejectsEarlierInsertions()
		{
			var list = new ObservableList<int>(new[] { 1, 2, 3, 4, 5 });
			var seen = new List<int>();
			// Trace: after 1 and 2 are seen the list becomes 3, 4 and then 3, 6, 4; the walk
			// continues from 3, so the 6 inserted ahead of it is also seen.
			using (var e = list.GetSafeEnumerator())
			{
				while (e.MoveNext())
				{
					seen.Add(e.Current);
					if (e.Current == 2)
					{
						list.RemoveAt(0);
						list.Remove(2);
						list.Remove(5);
						list.Insert(1, 6);
					}
				}
			}
			Assert.Equal(new[] { 1, 2, 3, 6, 4 }, seen);

			var safe = list.GetSafeEnumerator();
			safe.MoveNext();
			safe.MoveNext();
			// With the enumerator on 6 at index 1, inserting at or before that index throws until
			// the enumerator is disposed.
			Assert.Throws<InvalidOperationException>(() => list.Insert(1, 7));
			Assert.Throws<InvalidOperationException>(() => list.Insert(0, 8));
			safe.Dispose();
			list.Insert(0, 9);
			Assert.Equal(new[] { 9, 3, 6, 4 }, list);
		}
	}
}
