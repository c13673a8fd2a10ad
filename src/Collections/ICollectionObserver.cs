/*
 * Declares callbacks taking the sending collection, the item and its index, both before and after
 * an item is added or removed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime;

namespace Ixtarex.Collections
{
    public interface ICollectionObserver<T>
    {
		void OnItemAdded(ObservableCollection<T> sender, T item, int index);
		void OnItemRemoved(ObservableCollection<T> sender, T item, int index);


        void OnBeforeItemAdded(ObservableCollection<T> sender, T item, int index);
        void OnBeforeItemRemoved(ObservableCollection<T> sender, T item, int index);
        
		
    }   
}
