/*
 * Tests routed events over a chain of nodes: raising from a leaf visits handlers in bubble, tunnel
 * or direct order, a handled flag cuts the route short, and handlers can be removed, even from
 * inside a handler during a raise.
 */
using System.Collections.Generic;
using Ixtarex.Util;
using Xunit;

namespace Ixtarex.Tests
{
	public class RoutedEventTests
	{
		/// <summary>
		/// Handler storage is created only when asked to create, so a node that never had a handler
		/// returns null.
		/// </summary>
		class Node : IRoutedEventNode
		{
			RoutedEventNodeHandlers handlers;
			public string Name;
			public IRoutedEventNode Parent { get; set; }

			public IRoutedEventNodeHandlers GetRoutedEventNodeHandlers(bool create)
			{
				if (handlers == null && create)
					handlers = new RoutedEventNodeHandlers();
				return handlers;
			}
		}

		static List<string> Route(RoutingStrategy strategy, string handledAt = null)
		{
			var root = new Node { Name = "root" };
			var middle = new Node { Name = "middle", Parent = root };
			// bare gets no handlers, so it never appears in the log though the route passes it.
			var bare = new Node { Name = "bare", Parent = middle };
			var leaf = new Node { Name = "leaf", Parent = bare };
			var routedEvent = new RoutedEvent<RoutedEventArgs>(strategy);
			var calls = new List<string>();
			foreach (var node in new[] { root, middle, leaf })
			{
				var name = node.Name;
				RoutedEventHandler<RoutedEventArgs> handler = (sender, e) => {
					calls.Add(name + " from " + ((Node)e.Source).Name);
					// Handled is reassigned on every call, so it becomes true only at the node
					// named by handledAt.
					e.Handled = name == handledAt;
				};
				node.AddHandler(routedEvent, handler);
				node.AddHandler(routedEvent, (sender, e) => calls.Add(name + " again"));
				// Registering the same delegate twice still logs one entry per node, as the
				// expected arrays show.
				node.AddHandler(routedEvent, handler);
			}
			leaf.RaiseEvent(routedEvent, new RoutedEventArgs());
			return calls;
		}

		[Fact]
		public void EventsFollowTheirRoutingStrategy()
		{
			Assert.Equal(new[] { "leaf from leaf", "leaf again", "middle from leaf", "middle again", "root from leaf", "root again" }, Route(RoutingStrategy.Bubble));
			Assert.Equal(new[] { "root from leaf", "root again", "middle from leaf", "middle again", "leaf from leaf", "leaf again" }, Route(RoutingStrategy.Tunnel));
			Assert.Equal(new[] { "leaf from leaf", "leaf again" }, Route(RoutingStrategy.Direct));
		}

		[Fact]
		public void HandledStopsTheRoute()
		{
			// Marking middle handled also skips middle's own second handler.
			Assert.Equal(new[] { "leaf from leaf", "leaf again", "middle from leaf" }, Route(RoutingStrategy.Bubble, "middle"));
			Assert.Equal(new[] { "root from leaf", "root again", "middle from leaf" }, Route(RoutingStrategy.Tunnel, "middle"));
		}

		[Fact]
		public void RemovedHandlersAreNotCalled()
		{
			var node = new Node();
			var routedEvent = new RoutedEvent<ItemRoutedEventArgs<int>>();
			var items = new List<int>();
			RoutedEventHandler<ItemRoutedEventArgs<int>> handler = (sender, e) => items.Add(e.Item);
			var empty = new Node();
			// Removing from a node without handlers must not create storage.
			empty.RemoveHandler(routedEvent, handler);
			Assert.Null(empty.GetRoutedEventNodeHandlers(false));
			node.AddHandler(routedEvent, handler);
			node.RaiseEvent(routedEvent, new ItemRoutedEventArgs<int>(1));
			node.RemoveHandler(routedEvent, handler);
			node.RaiseEvent(routedEvent, new ItemRoutedEventArgs<int>(2));
			Assert.Equal(new[] { 1 }, items);

			RoutedEventHandler<ItemRoutedEventArgs<int>> once = null;
			// Trace: raising 3 runs once, which removes itself, and handler still runs in the same
			// raise; raising 4 runs only handler, giving 1, 3, 3, 4.
			once = (sender, e) => { items.Add(e.Item); node.RemoveHandler(routedEvent, once); };
			node.AddHandler(routedEvent, once);
			node.AddHandler(routedEvent, handler);
			node.RaiseEvent(routedEvent, new ItemRoutedEventArgs<int>(3));
			node.RaiseEvent(routedEvent, new ItemRoutedEventArgs<int>(4));
			Assert.Equal(new[] { 1, 3, 3, 4 }, items);
		}
	}
}
