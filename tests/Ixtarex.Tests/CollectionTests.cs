/*
 * Checks three collections: a hash set that keeps insertion order, a comparer wrapper that
 * remembers the latest value found below a tracked item, and a sorted set whose enumeration must
 * cope with edits made mid-loop. Each test drives one type through adds, removes and clears and
 * compares the visible order with an expected array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Collections;
using Xunit;

namespace Ixtarex.Tests
{
	public class CollectionTests
	{
		[Fact]
		public void LinkedHashSetKeepsInsertionOrder()
		{
			var set = new LinkedHashSet<string>();
			Assert.True(set.Add("c"));
			Assert.True(set.Add("a"));
			Assert.True(set.Add("b"));
			// Adding an element already present returns false and leaves it at its first position.
			Assert.False(set.Add("c"));
			Assert.Equal(new[] { "c", "a", "b" }, set);
			Assert.Equal(3, set.Count);
			Assert.True(set.Contains("a"));

			Assert.True(set.Remove("c"));
			Assert.False(set.Remove("c"));
			Assert.False(set.Contains("c"));
			set.Add("c");
			var array = new string[4];
			// Copying starts at index 1, so slot 0 keeps its null and the re-added c comes last.
			set.CopyTo(array, 1);
			Assert.Equal(new[] { null, "a", "b", "c" }, array);

			set.Clear();
			Assert.Empty(set);
			Assert.Equal(0, set.Count);
		}

		[Fact]
		public void TrackingComparerRecordsLastLowerOfTrackedItem()
		{
			var comparer = new TrackingComparer<string>(StringComparer.Ordinal);
			Assert.True(comparer.Compare("b", "a") > 0);
			Assert.False(comparer.HasLower);

			// With m tracked, c counts as lower whether passed first or second, z does not, and
			// the later f replaces c as LastLower.
			comparer.SetTrackedItem("m");
			comparer.Compare("m", "c");
			comparer.Compare("z", "m");
			comparer.Compare("f", "m");
			Assert.True(comparer.HasLower);
			Assert.Equal("f", comparer.LastLower);

			comparer.ClearTrackedItem();
			Assert.False(comparer.HasLower);
			comparer.Compare("m", "c");
			Assert.False(comparer.HasLower);
			Assert.Null(comparer.LastLower);

			// A null tracked item records nothing, even against a null argument.
			comparer.SetTrackedItem(null);
			comparer.Compare("m", null);
			Assert.False(comparer.HasLower);
		}

		class Descending : IComparer<int>
		{
			public int Compare(int x, int y) { return y.CompareTo(x); }
		}

		[Fact]
		public void OrderedSetEnumeratesInComparerOrder()
		{
			// The duplicate 3 is dropped and the null comparer sorts ascending.
			var set = new OrderedSet<int>(new[] { 3, 1, 2, 3 }, (IComparer<int>)null);
			Assert.Equal(new[] { 1, 2, 3 }, set);
			Assert.Equal(3, set.Count);

			set.Add(4);
			set.Add(0);
			set.Add(5);
			set.Add(2);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, set);
			Assert.Equal(new[] { 5, 4, 3, 2, 1, 0 }, set.Reverse());

			set.Remove(3);
			set.Remove(9);
			Assert.Equal(new[] { 0, 1, 2, 4, 5 }, set);
			set.Clear();
			Assert.Empty(set);
			Assert.Equal(0, set.Count);
		}

		[Fact]
		public void OrderedSetUsesTheGivenComparer()
		{
			var descending = new OrderedSet<int>((IComparer<int>)new Descending());
			var tracking = new OrderedSet<int>((ITrackingComparer<int>)new TrackingComparer<int>(new Descending()));
			var empty = new OrderedSet<int>();
			foreach (var i in new[] { 2, 5, 1, 4 })
			{
				descending.Add(i);
				tracking.Add(i);
				empty.Add(i);
			}
			Assert.Equal(new[] { 5, 4, 2, 1 }, descending);
			Assert.Equal(new[] { 5, 4, 2, 1 }, tracking);
			Assert.Equal(new[] { 1, 2, 4, 5 }, empty);
			// Reversing a descending set gives ascending order.
			Assert.Equal(new[] { 1, 2, 4, 5 }, new OrderedSet<int>(new[] { 4, 2, 5, 1 }, new Descending()).Reverse());
		}

		[Fact]
		public void OrderedSetEnumerationSurvivesRemoveAndStopsAfterClear()
		{
			var set = new OrderedSet<int>(new[] { 1, 2, 3, 4, 5 }, (IComparer<int>)null);
			var seen = new List<int>();
			// Removing the current item and the next one does not stop the loop; it resumes at 4.
			foreach (var i in set)
			{
				seen.Add(i);
				if (i == 2)
				{
					set.Remove(2);
					set.Remove(3);
				}
			}
			Assert.Equal(new[] { 1, 2, 4, 5 }, seen);

			seen.Clear();
			// The expected run here is 5 then 4 only: once 1 is removed ahead of the reverse walk,
			// 2 is not visited.
			foreach (var i in set.Reverse())
			{
				seen.Add(i);
				if (i == 4)
					set.Remove(1);
			}
			Assert.Equal(new[] { 5, 4 }, seen);

			seen.Clear();
			// Clearing inside the loop ends it after the current item.
			foreach (var i in set)
			{
				seen.Add(i);
				set.Clear();
			}
			Assert.Equal(new[] { 4 }, seen);
		}
	}
}
