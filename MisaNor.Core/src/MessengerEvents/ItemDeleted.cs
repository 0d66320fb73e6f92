/*
 * Messenger message announcing a deleted item of type T; the item can only be set at construction.
 */
using MvvmCross.Plugin.Messenger;

namespace MisaNor.Core.MessengerEvents
{
    public class ItemDeleted<T> : MvxMessage where T : class
    {
        public T Item { get; private set; }
        public ItemDeleted(object sender, T item) : base(sender)
        {
            Item = item;
        }
    }
}
