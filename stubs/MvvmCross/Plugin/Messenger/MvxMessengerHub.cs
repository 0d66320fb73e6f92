// Stand-in for the MvvmCross 6 Messenger plugin (MvvmCross.Plugin.Messenger: IMvxMessenger, MvxMessage,
// MvxSubscriptionToken, MvxMessengerHub): synchronous publish/subscribe by message type.
using System;
using System.Collections.Generic;
using System.Threading;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    /// <summary>
    /// Disposing the token ends its subscription; later disposals do nothing.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        internal MvxSubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Publish delivers on the publishing thread, in subscription order, to the subscribers of exactly
    /// TMessage (not of its base types). Subscriptions are held strongly until their token is disposed.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<Action<MvxMessage>>> _subscriptions = new Dictionary<Type, List<Action<MvxMessage>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            Action<MvxMessage> delivery = message => deliveryAction((TMessage) message);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out List<Action<MvxMessage>> deliveries))
                {
                    deliveries = new List<Action<MvxMessage>>();
                    _subscriptions.Add(typeof(TMessage), deliveries);
                }

                deliveries.Add(delivery);
            }

            return new MvxSubscriptionToken(() =>
            {
                lock (_subscriptions)
                {
                    _subscriptions[typeof(TMessage)].Remove(delivery);
                }
            });
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            Action<MvxMessage>[] deliveries;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out List<Action<MvxMessage>> subscribed))
                {
                    return;
                }

                deliveries = subscribed.ToArray();
            }

            foreach (Action<MvxMessage> delivery in deliveries)
            {
                delivery(message);
            }
        }
    }
}
