/*
 * Exercises three library pieces: an observable list whose handlers print each insertion, removal
 * and change, an ordered set of integers, and a property reference that writes and reads a
 * settings field by name.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Collections;
using Ixtarex.Util;

namespace Example
{
	class Settings
	{
		public string Title = "untitled";
	}

	class Program
	{
		static void Main()
		{
			var list = new ObservableList<string>();
			list.ItemAdded += e => Console.WriteLine("added " + e.Item + " at " + e.Index);
			list.ItemRemoved += e => Console.WriteLine("removed " + e.Item + " from " + e.Index);
			list.Changed += () => Console.WriteLine("list is now: " + string.Join(", ", list));
			list.Add("apple");
			list.Insert(0, "pear");
			list.RemoveAt(1);

			// A null comparer gives ascending order, so this prints 3, 4, 5, 9.
			var set = new OrderedSet<int>(new[] { 5, 3, 9 }, (IComparer<int>)null);
			set.Add(4);
			Console.WriteLine("ordered set: " + string.Join(", ", set));

			var settings = new Settings();
			var title = PropertyReference.FromNames(settings, new[] { "Title" });
			title.SetValue("report");
			Console.WriteLine(title.FullName + " = " + title.GetValue());
		}
	}
}
