/*
 * Declares a handler type that receives a single IndexedListItemArgs argument.
 */
namespace Ixtarex.Collections
{
    public delegate void IndexedListItemDelegate <T> (IndexedListItemArgs<T> e);
}
