/*
 * Declares three generic event handler delegates, each taking a sender and a typed event-args
 * object.
 */
using Ixtarex.Collections;


namespace Ixtarex.Util
{
    public delegate void ValueChangingEventHandler<T>(object sender, ValueChangingEventArgs<T> e);

    public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);

    public delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);
}
