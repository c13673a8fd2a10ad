/*
 * Routed-event plumbing: extension methods on a node add and remove handlers through the node's
 * handler store, and hand raising to the routed event itself. RoutedEventNodeHandlers is such a
 * store. It maps each event object to its handler collection, drops an event's entry once its last
 * handler is removed, and returns an empty sequence for events with none.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace Ixtarex.Util
{
    public static class RoutedEvents
	{
        #region EventRaising
        /// <summary>
        /// Passes create true, so the node builds its handler store on first use.
        /// </summary>
        public static void AddHandler <T>(this IRoutedEventNode node, RoutedEvent <T> routedEvent, RoutedEventHandler<T> handler)        
            where T : RoutedEventArgs
        {
            node.GetRoutedEventNodeHandlers(true).AddHandler(routedEvent, handler);
        }

        public static void RemoveHandler<T>(this IRoutedEventNode node, RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler)        
            where T: RoutedEventArgs
        {
            // Passes create false and does nothing when the node has no store yet, so removing
            // never creates one.
            IRoutedEventNodeHandlers handlers = node.GetRoutedEventNodeHandlers(false);
            if (handlers != null)
            {
                handlers.RemoveHandler(routedEvent, handler);
            }
        }

		public static void RaiseEvent<T>(this IRoutedEventNode node, RoutedEvent<T> routedEvent, T args)        
            where T: RoutedEventArgs
		{
			// Only forwards; how the event travels is left to RoutedEvent.Raise.
			routedEvent.Raise (node, args);
		}

        #endregion
    }

    public interface IRoutedEventNode 
    {        
        IRoutedEventNode Parent { get; }
        /// <summary>
        /// Callers here pass true when adding and false when removing, and treat a null result as
        /// having no handlers.
        /// </summary>
        IRoutedEventNodeHandlers GetRoutedEventNodeHandlers(bool create);
    }

    public interface IRoutedEventNodeHandlers
    {
        IEnumerable<Delegate> GetHandlers(object routedEvent);

        void AddHandler(object routedEvent, Delegate handler);

        void RemoveHandler(object routedEvent, Delegate handler);        
    }

    public class RoutedEventNodeHandlers : IRoutedEventNodeHandlers
    {
        /// <summary>
        /// Keys are compared by the event object's own equality; each value holds the handlers
        /// added for that event.
        /// </summary>
        private Dictionary<object, Collections.LinkedHashSet<Delegate>> routedEvents = new Dictionary<object, Collections.LinkedHashSet<Delegate>>();

        public IEnumerable<Delegate> GetHandlers(object routedEvent)
        {
            Collections.LinkedHashSet<Delegate> handlers;
            if (routedEvents.TryGetValue(routedEvent, out handlers))
            {
                // Returns the live set; the raise walks a copy of it.
                return handlers;
            }
            else
            {
                return Enumerable.Empty<Delegate>();
            }
        }

        public void AddHandler(object routedEvent, Delegate handler)
        {
            Collections.LinkedHashSet<Delegate> handlers;
            if (!routedEvents.TryGetValue(routedEvent, out handlers))
            {
                handlers = new Collections.LinkedHashSet<Delegate>();
                routedEvents[routedEvent] = handlers;
            }
            handlers.Add(handler);
        }

        public void RemoveHandler(object routedEvent, Delegate handler)
        {
            Collections.LinkedHashSet<Delegate> handlers;
            if (routedEvents.TryGetValue(routedEvent, out handlers))
            {
                handlers.Remove(handler);
                // Removing the empty entry sends later GetHandlers calls to the empty path and
                // keeps the map from holding unused events.
                if (handlers.Count == 0)
                {
                    routedEvents.Remove(routedEvent);
                }
            }
        }
    }

    public enum RoutingStrategy
    {
        Bubble,
        Tunnel,
        Direct
    }
}
