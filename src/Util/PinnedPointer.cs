/*
 * Pins an object with a GCHandle so the garbage collector cannot move it, and converts implicitly
 * to the pinned object's address for native calls. The address is valid only until Dispose frees
 * the handle. Dispose also suppresses finalization, so the throwing finalizer runs only for
 * instances that were never disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Util
{
    public class PinnedPointer : IDisposable
    {
        static List<PinnedPointer> pointers;
        GCHandle handle;

        static PinnedPointer() {
            pointers = new List<PinnedPointer>();
        }

        public PinnedPointer(object obj) {
            handle = GCHandle.Alloc(obj, GCHandleType.Pinned);
        }

        public static implicit operator IntPtr(PinnedPointer pinnedPointer) {
            // For an array this is the address of its first element.
            return pinnedPointer.handle.AddrOfPinnedObject();
        }

        public void Dispose() {
            GC.SuppressFinalize(this);
            this.handle.Free();
        }

        ~PinnedPointer() {
            throw new InvalidOperationException("A 'PinnedPointer' was not disposed. Make sure you use 'PinnedPointer' only in 'using' blocks or that it is disposed in a 'finally' block as it MUST stay short lived.");
        }

        private void CheckForLatentPointers() {
            if (pointers.Any()) {
                throw new InvalidOperationException("One or more 'PinnedPointer' were not disposed. Make sure you use 'PinnedPointer' only in 'using' blocks or that it is disposed in a 'finally' block as they MUST stay short lived.");
            }
        }
    }
}
