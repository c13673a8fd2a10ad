using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Util
{
	/// <summary>
	/// Used to safely use a value rather than a reference.
	/// 
	/// You can create a <see cref="IntPointer"/> that points directly to a struct or value using
	/// the following code:
	///   using (var value = new IntPointer(foo)) {
	///      // Do something using 'value.Handle'
	///   }
	///   
	/// If native code has mutated the struct or value you should re-read it from the
	/// IntPointer using:
	///   foo = value.GetValue()
	/// </summary>
	public class IntPointer<T> : IDisposable
	{
		/// <summary>
		/// The isReference argument is never read; the value is always copied into unmanaged
		/// memory.
		/// </summary>
		public IntPointer(T obj, bool isReference = false)
		{
			// Allocate a block of unmanaged memory
			var size = Marshal.SizeOf(typeof(T));
			// Memory is sized by the marshalled layout of T, which can differ from its managed
			// size.
			Handle = Marshal.AllocHGlobal(size);
			// Copy our managed struct into the unmanaged memory
			Marshal.StructureToPtr(obj, Handle, false);
		}
		
		/// <summary>
		/// Native code may have changed the memory, so this reads a fresh copy each call.
		/// </summary>
		public T GetValue()
		{
			return (T)Marshal.PtrToStructure(Handle, typeof(T));
		}
		
		public void Dispose()
		{
			// Suppressing finalization here keeps the throwing finalizer from running for a
			// disposed instance.
			GC.SuppressFinalize(this);
			// Free out managed object
			Marshal.DestroyStructure(Handle, typeof(T));
			// Free the unmanaged memory
			Marshal.FreeHGlobal(Handle);
			// Handle is zero after disposal, so GetValue must not be called afterwards.
			Handle = IntPtr.Zero;
		}
		
		/// <summary>
		/// Reaching the finalizer means Dispose was never called, and the exception reports that
		/// misuse.
		/// </summary>
		~IntPointer()
		{
			throw new InvalidOperationException("A 'IntPointer' was not disposed. Make sure you use 'IntPointer' only in 'using' blocks or that it is disposed in a 'finally' block as it MUST stay short lived.");
		}
		
		public IntPtr Handle { get; private set; }
	}
}
