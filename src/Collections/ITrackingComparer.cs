/*
 * Extends IComparer with a settable and clearable tracked item, plus read-only LastLower and
 * HasLower properties.
 */
using System.Collections.Generic;
using Ixtarex.Collections;
using System.Collections;

namespace Ixtarex.Collections
{
    public interface ITrackingComparer <T> : IComparer<T>
    {
        void SetTrackedItem(T item);
        void ClearTrackedItem();

        T LastLower { get; }
        bool HasLower { get; }
    }
}
