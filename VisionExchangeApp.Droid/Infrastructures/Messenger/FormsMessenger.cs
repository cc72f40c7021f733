using System;
using Xamarin.Forms;

namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// Sends and receives messages through Xamarin.Forms' MessagingCenter, keyed by the message
    /// type, so that every instance shares one bus. Handlers run on the sender's thread.
    /// </summary>
    public class FormsMessenger
    {
        public void Send<T>(T message, object sender)
        {
            MessagingCenter.Send<object, T>(sender, typeof(T).FullName, message);
        }

        public void Subscribe<T>(object subscriber, Action<object, T> callback)
        {
            MessagingCenter.Subscribe<object, T>(subscriber, typeof(T).FullName, callback);
        }

        public void Unsubscribe<T>(object subscriber)
        {
            MessagingCenter.Unsubscribe<object, T>(subscriber, typeof(T).FullName);
        }
    }
}
