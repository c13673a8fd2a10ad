using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Stores a new value into a field, optionally letting a changing handler cancel or replace it
	/// and a changed handler observe the result.
	/// </summary>
	public static class ValueChanging
	{
		public static void ChangeValue<T>(ref T currentValue, T newValue, object sender = null, ValueChangingEventHandler<T> changing = null, ValueChangedEventHandler<T> changed = null)
		{
			// object.Equals is used, so equal values raise nothing, and two nulls count as equal.
			if (!Equals(currentValue, newValue))
			{
				T oldValue = currentValue;
				
				if (changing != null)
				{
					var changingArgs = new ValueChangingEventArgs<T>(oldValue, newValue);
					
					changing(sender, changingArgs);
					
					if (!changingArgs.Cancel) 
					{
						// The handler's AdjustedValue is stored even when it equals the old value,
						// and Changed is still raised in that case.
						currentValue = changingArgs.AdjustedValue;
						
						if (changed != null)
							changed(sender, new ValueChangedEventArgs<T>(oldValue, currentValue));
					}
				}
				else
				{
					currentValue = newValue;

					if (changed != null)
						changed(sender, new ValueChangedEventArgs<T>(oldValue, currentValue));
				}
			}
		}
	}
	
	/// <summary>
	/// Arguments for an event raised when the value of a property or variable is going to be changed. 
	/// </summary>
	public class ValueChangingEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Creates a new instance of the ValueChangingEventArgs class.
		/// </summary>
		/// <param name="oldValue">The value of the property or variable before the change.</param>
		/// <param name="newValue">The value of the property or variable after the change.</param>
		public ValueChangingEventArgs(T oldValue, T newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
			// Starts equal to the requested value, so a handler that leaves it alone accepts the
			// change as asked.
			AdjustedValue = newValue;
		}		

		/// <summary>
		/// Gets the value of the property or variable before the change.
		/// </summary>
		public T OldValue { get; private set; }
		
		/// <summary>
		/// Gets the value of the property or variable after the change.
		/// </summary>
		public T NewValue { get; private set; }
		
		/// <summary>
		/// Gets or sets whether the value change should be cancelled. The value of AdjustedValue is not used if Cancel is set to True.
		/// </summary>
		public bool Cancel { get; set; }
		
		/// <summary>
		/// Gets or sets the value that should be stored to replace the requested value. By default this is the original requested value, but it may
		/// be modified by the event handler. The value stored never changes if Cancel is set to True.
		/// </summary>
		public T AdjustedValue { get; set; }
	}

	/// <summary>
	/// Arguments for an event raised when the a collection changes. 
	/// </summary>
	public class ItemEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Creates a new instance of the ItemEventArgs class.
		/// </summary>
		public ItemEventArgs(T item)
		{
			Item = item; 
		}
		/// <summary>
		/// Gets the item that changed.
		/// </summary>
		public T Item { get; private set; }
	}
}
