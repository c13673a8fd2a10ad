using System;
using System.Linq;

namespace Ixtarex.Util
{
    /// <summary>
    /// Allows a class to provide a routed event, which can traverse a hierarchy of IRoutedEventNode objects.
    /// </summary>
	public class RoutedEvent<T> where T : RoutedEventArgs
    {
        public RoutedEvent() : this(RoutingStrategy.Bubble) { }

        public RoutedEvent(RoutingStrategy routingStrategy)
        {
            // The default route follows each node's Parent up to the top of the tree.
            findNextNode = (args, node) => { return node.Parent; };
            
            strategy = routingStrategy;
        }
        
		// Finds the next node to which this event should be sent.
        Func<T, IRoutedEventNode, IRoutedEventNode> findNextNode;
        
		// The routing strategy in use for this event.
		RoutingStrategy strategy;
        
        // Raises this event, starting at the specified node.
		internal void Raise(IRoutedEventNode node, T args)
        {
            // The source is overwritten, so reused arguments always report the node they were last
            // raised on.
            args.Source = node;

            // Handle the event, and raise it on the next node to be handled.

            if (strategy == RoutingStrategy.Direct)
                DirectRaise(args);
            else if (strategy == RoutingStrategy.Bubble)
                BubbleRaise(args);			
            else if (strategy == RoutingStrategy.Tunnel)
                TunnelRaise(args.Source, args);
        }
        
        void DirectRaise(T args)
        {
            HandleNode(args.Source, args);
        }
        
        void BubbleRaise(T args)
        {
            IRoutedEventNode node = args.Source;
                
            while (node != null)
            {
                // Bubbling stops at the first node whose handler marks the event handled.
                if (!HandleNode(node, args))
                    return;

                node = findNextNode(args, node);
            }
        }

        /// <summary>
        /// Recurses to the topmost node first, then handles on the way back down, so the topmost
        /// node sees the event first. Recursion depth equals the depth of the tree.
        /// </summary>
        bool TunnelRaise(IRoutedEventNode node, T args)
        {
            IRoutedEventNode nextNode = findNextNode(args, node);
            
			if (nextNode != null)
            {
                if (!TunnelRaise(nextNode, args))
                    return false;
            }

            return HandleNode(node, args);
		}
        
        bool HandleNode(IRoutedEventNode node, T args)
        {
            // Nodes without a handler table are passed over, and the event keeps routing.
            var nodeHandlers = node.GetRoutedEventNodeHandlers(false);

            if (nodeHandlers != null)
            {
                // A copy, so a handler may add or remove handlers on any store while the event is
                // raised; the change applies from the next raise.
                var handlers = nodeHandlers.GetHandlers(this).ToArray();
            
                // Handlers are cast to this event's argument type; a handler registered with a
                // different argument type throws here.
                foreach (RoutedEventHandler<T> handler in handlers) 
                {
                    handler(node, args);
                    
                    // The remaining handlers on this node are skipped too, not only later nodes.
                    if (args.Handled)
                        return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Routed event handler, for any routed event that requires arguments of RoutedEventArgs or any derived type.
    /// </summary>
	public delegate void RoutedEventHandler<T>(IRoutedEventNode d, T e) where T : RoutedEventArgs;

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { 
			Source = null; 
			Handled = false;
		}

        /// <summary>
        /// Gets an object containing no data and having a source of null.
        /// </summary>
        public static RoutedEventArgs Empty
        {
            // A new instance is returned on every access, so setting Handled on one does not
            // affect later uses.
            get { return new RoutedEventArgs(); }
        }

        public IRoutedEventNode Source { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current event is handled.
        /// 
        /// If the event is handled, it will not propagate any further through the routing path.
        /// </summary>
        public bool Handled { get; set; }
    }
	
	/// <summary>
	/// Used to raise a routed event for an item, such as ItemAdded.
	/// </summary>
	public class ItemRoutedEventArgs<T> : RoutedEventArgs
	{
		public ItemRoutedEventArgs(T item) { Item = item; }
		
		public T Item { get; private set; }
	}
}
