/*
 * Keeps a set of unique items in a linked list whose order follows the comparer, and lets
 * enumerators keep running across adds, removes and clears. A sorted set and a node dictionary
 * decide membership. During the sorted-set insert, the tracking comparer reports which element the
 * new item follows, and Add links the new node after that one. Each live forward or reverse
 * enumerator registers a cursor in nextNodes or previousNodes; Remove shifts a cursor off a
 * removed node, and Clear nulls every cursor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{
    public class OrderedSet<T> : IEnumerable<T> {
        private SortedSet<T> components;
        private LinkedList<T> list;
        /// <summary>
        /// Cursors of active forward enumerators; each holds the next list node to yield, or null
        /// when that enumerator is finished.
        /// </summary>
        private LinkedList<LinkedListNode<T>> nextNodes;
        private LinkedList<LinkedListNode<T>> previousNodes;
        /// <summary>
        /// Maps each item to its list node so Add and Remove find it directly; keys use the default
        /// equality comparer, not the set's comparer.
        /// </summary>
        private Dictionary<T, LinkedListNode<T>> componentNodes;
        private ITrackingComparer<T> comparer;

        public OrderedSet() : this(Enumerable.Empty<T>(), TrackingComparer<T>.Default) { }

        public OrderedSet(IComparer<T> comparer) : this(Enumerable.Empty<T>(), new TrackingComparer<T>(comparer)) { }

        public OrderedSet(ITrackingComparer<T> comparer) : this(Enumerable.Empty<T>(), new TrackingComparer<T>(comparer)) { }

        public OrderedSet(IEnumerable<T> items, IComparer<T> comparer = null) : this(items, new TrackingComparer<T>(comparer)) { }

        /// <summary>
        /// The list starts in the sorted set's order, with duplicates folded. ToDictionary throws on
        /// null items.
        /// </summary>
        public OrderedSet(IEnumerable<T> items, ITrackingComparer<T> comparer = null) {
            this.comparer = comparer;
            nextNodes = new LinkedList<LinkedListNode<T>>();
            previousNodes = new LinkedList<LinkedListNode<T>>();
            components = new SortedSet<T>(items, comparer);
            list = new LinkedList<T>(components);
            componentNodes = OrderedSet<T>.EnumerateLinkedListNodes(list).ToDictionary(n => n.Value);
        }

        public void Add(T item) {
            if (!componentNodes.ContainsKey(item)) {
                // Tracking is on only around the sorted-set insert, so the comparisons made there
                // record the last element found lower than the item, and later Compare calls
                // record nothing.
                comparer.SetTrackedItem(item);
                components.Add(item);

                var addNode = new LinkedListNode<T>(item);
                componentNodes.Add(item, addNode);
                // No lower element seen means the item goes first. Example: with list 2,5,9 and
                // adding 7, if the last lower element compared is 5, the node goes after 5, giving
                // 2,5,7,9.
                if (!comparer.HasLower || comparer.LastLower == null) {
                    list.AddFirst(addNode);
                } else {
                    LinkedListNode<T> addAfterNode;
                    if (componentNodes.TryGetValue(comparer.LastLower, out addAfterNode)) {
                        list.AddAfter(addAfterNode, addNode);
                    } else {
                        list.AddLast(addNode);
                    }
                }

                comparer.ClearTrackedItem();
            }
        }

        public static IEnumerable<LinkedListNode<S>> EnumerateLinkedListNodes<S>(LinkedList<S> linkedList) {
            for (var node = linkedList.First; node != null; node = node.Next) {
                yield return node;
            }
        }

        public void Remove(T item) {
            LinkedListNode<T> removeNode;
            if (componentNodes.TryGetValue(item, out removeNode)) {
                // Cursors must move before the node is unlinked, because a removed LinkedListNode
                // no longer has Next or Previous links.
                this.MoveNextNodes(removeNode);
                list.Remove(removeNode);

                components.Remove(item);
                componentNodes.Remove(item);
            }
        }

        private void MoveNextNodes(LinkedListNode<T> removeNode) {
            foreach (var nextNode in EnumerateLinkedListNodes(nextNodes)) {
                if (nextNode.Value != null && nextNode.Value == removeNode) {
                    nextNode.Value = nextNode.Value.Next;
                }
            }
            foreach (var prevNode in EnumerateLinkedListNodes(previousNodes)) {
                if (prevNode.Value != null && prevNode.Value == removeNode) {
                    prevNode.Value = prevNode.Value.Previous;
                }
            }
        }

        private IEnumerator<T> GetListEnumerator() {
            // The cursor is registered only when enumeration starts, on the first MoveNext. It
            // advances before each yield, so it points at the item still to come, and removing the
            // item just yielded leaves it untouched.
            var node = new LinkedListNode<LinkedListNode<T>>(list.First);
            nextNodes.AddLast(node);
            try {
                while (node.Value != null) {
                    var item = node.Value.Value;
                    node.Value = node.Value.Next;
                    yield return item;
                }
            } finally {
                // Runs on completion or on Dispose, so finished enumerators are no longer shifted
                // by Remove.
                nextNodes.Remove(node);
            }
        }

        private IEnumerable<T> GetReverseListEnumerable() {
            var node = new LinkedListNode<LinkedListNode<T>>(list.Last);
            previousNodes.AddLast(node);
            try {
                T item;
                while (node.Value != null) {
                    item = node.Value.Value;
                    node.Value = node.Value.Previous;
                    yield return item;
                }
            } finally {
                previousNodes.Remove(node);
            }
        }

        public IEnumerable<T> Reverse() {
            return GetReverseListEnumerable();
        }

        public int Count {
            get { return components.Count; }
        }

        public void Clear() {
            // Nulling every cursor makes each live enumerator stop at its next MoveNext instead of
            // walking detached nodes.
            foreach (var nextNode in EnumerateLinkedListNodes(nextNodes)) {
                nextNode.Value = null;
            }
            foreach (var prevNode in EnumerateLinkedListNodes(previousNodes)) {
                prevNode.Value = null;
            }
            components.Clear();
            list.Clear();
            componentNodes.Clear();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return this.GetListEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetListEnumerator();
        }
    }
}
