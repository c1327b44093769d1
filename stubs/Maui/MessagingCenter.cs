// Stand-in for Microsoft.Maui.Controls.MessagingCenter, public in the MAUI version the app was written for and
// internal in the served Microsoft.Maui.Controls 10.0.100 (CS0122). Same namespace and call shapes, so no call site
// changes. A send reaches the subscriptions with the same message name whose sender type is the send's TSender or a
// base of it (and, for sends with an argument, whose argument type takes the send's TArgs), and whose source filter,
// if given, is the sender. Subscribers are held weakly; a collected subscriber gets nothing.
namespace Microsoft.Maui.Controls;

public static class MessagingCenter
{
    sealed class Subscription
    {
        public WeakReference Subscriber;
        public string Message;
        public Type SenderType;
        public Type ArgsType;
        public object Source;
        public Action<object, object> Callback;
    }

    static readonly List<Subscription> subscriptions = new();

    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        ArgumentNullException.ThrowIfNull(callback);
        Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
    }

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        ArgumentNullException.ThrowIfNull(callback);
        Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
    }

    public static void Send<TSender>(TSender sender, string message) where TSender : class
    {
        ArgumentNullException.ThrowIfNull(sender);
        Deliver(sender, message, typeof(TSender), null, null);
    }

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
    {
        ArgumentNullException.ThrowIfNull(sender);
        Deliver(sender, message, typeof(TSender), typeof(TArgs), args);
    }

    public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        => Remove(subscriber, message, typeof(TSender), null);

    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

    static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
    {
        ArgumentNullException.ThrowIfNull(message);
        lock (subscriptions)
            subscriptions.Add(new Subscription { Subscriber = new WeakReference(subscriber), Message = message, SenderType = senderType, ArgsType = argsType, Source = source, Callback = callback });
    }

    static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
    {
        ArgumentNullException.ThrowIfNull(message);
        List<Subscription> targets;
        lock (subscriptions)
        {
            subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
            targets = subscriptions.FindAll(s => s.Message == message
                && s.SenderType.IsAssignableFrom(senderType)
                && (argsType == null ? s.ArgsType == null : s.ArgsType != null && s.ArgsType.IsAssignableFrom(argsType))
                && (s.Source == null || ReferenceEquals(s.Source, sender)));
        }
        foreach (var s in targets)
        {
            // A callback may unsubscribe others; those are not called any more.
            bool live;
            lock (subscriptions) live = subscriptions.Contains(s) && s.Subscriber.IsAlive;
            if (live) s.Callback(sender, args);
        }
    }

    static void Remove(object subscriber, string message, Type senderType, Type argsType)
    {
        ArgumentNullException.ThrowIfNull(subscriber);
        ArgumentNullException.ThrowIfNull(message);
        lock (subscriptions)
            subscriptions.RemoveAll(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                && (!s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber)));
    }
}
