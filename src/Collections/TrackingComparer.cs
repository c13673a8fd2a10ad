/*
 * Wraps a comparer and, while an item is tracked, remembers the most recent element that a Compare
 * call reported as lower than that item, in whichever argument position the item was.
 * SetTrackedItem resets that record, and ClearTrackedItem turns tracking off.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Collections
{
    public class TrackingComparer<T> : ITrackingComparer<T> {
        private T trackedItem;
        private T lastLower;
        private bool hasLower;
        private bool track;

        private IEqualityComparer<T> equalityComparer;
        private IComparer<T> comparer;

        public TrackingComparer(IComparer<T> comparer = null, IEqualityComparer<T> equalityComparer = null) {
            this.comparer = comparer ?? Comparer<T>.Default;
            this.equalityComparer = equalityComparer ?? EqualityComparer<T>.Default;
        }

        /// <summary>
        /// Returns a new instance on every access, so callers never share tracking state.
        /// </summary>
        public static TrackingComparer<T> Default {
            get {
                return new TrackingComparer<T>();
            }
        }

        public void SetTrackedItem(T value) {
            this.trackedItem = value;
            this.lastLower = default(T);
            this.hasLower = false;
            // A null tracked item leaves tracking off, so HasLower stays false.
            this.track = value != null;
        }

        public void ClearTrackedItem() {
            this.trackedItem = default(T);
            this.lastLower = default(T);
            this.hasLower = false;
            this.track = false;
        }

        public T LastLower {
            get { return lastLower; }
        }

        public bool HasLower {
            get { return hasLower; }
        }

        #region IComparer<T> Members

        public int Compare(T x, T y) {
            var result = comparer.Compare(x, y);
            if (track) {
                // Later matches overwrite earlier ones. Example: while tracking 5, Compare(5,3)
                // stores 3, and a following Compare(4,5) stores 4.
                if (result > 0 && this.equalityComparer.Equals(x, trackedItem)) {
                    this.hasLower = true;
                    this.lastLower = y;
                } else if (result < 0 && equalityComparer.Equals(y, trackedItem)) {
                    this.hasLower = true;
                    this.lastLower = x;
                }
            }
            return result;
        }

        #endregion
    }
}
