using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Arguments for an event raised when the value of a property or variable is changed. 
	/// </summary>
	public class ValueChangedEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Creates a new instance of the ValueChangedEventArgs class.
		/// </summary>
		/// <param name="oldValue">The value of the property or variable before the change.</param>
		/// <param name="newValue">The value of the property or variable after the change.</param>
		public ValueChangedEventArgs(T oldValue, T newValue)
		{
			// Both values are fixed when the arguments are built; handlers cannot alter them.
			OldValue = oldValue;
			NewValue = newValue;
		}		

		/// <summary>
		/// Gets the value of the property or variable before the change.
		/// </summary>
		public T OldValue { get; private set; }
		
		/// <summary>
		/// Gets the value of the property or variable after the change.
		/// </summary>
		public T NewValue { get; private set; }
	}
}
