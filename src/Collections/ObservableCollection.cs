/*
 * Forwards four item-change notifications, before and after an add or a remove, to an optional
 * observer, passing the collection itself along with the item and its index. The hooks are
 * protected virtual, so derived types call or override them, and with no observer every hook does
 * nothing.
 */
namespace Ixtarex.Collections {
    public class ObservableCollection<T> {
        private ICollectionObserver<T> observer;

        public ObservableCollection() {
        }

        public ObservableCollection(ICollectionObserver<T> observer) {
            this.observer = observer;
        }

        protected virtual void OnItemAdded(T item, int index) {
            if (observer != null) {
                observer.OnItemAdded(this, item, index);
            }
        }

        protected virtual void OnItemRemoved(T item, int index) {
            if (observer != null) {
                observer.OnItemRemoved(this, item, index);
            }
        }

        protected virtual void OnBeforeItemAdded(T item, int index) {
            if (observer != null) {
                observer.OnBeforeItemAdded(this, item, index);
            }
        }

        protected virtual void OnBeforeItemRemoved(T item, int index) {
            if (observer != null) {
                observer.OnBeforeItemRemoved(this, item, index);
            }
        }
    }
}
