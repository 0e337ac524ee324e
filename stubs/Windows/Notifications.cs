// Stand-in for the Windows toast notification service the app calls: the toast's XML is read
// into a document and handed to a notifier. There is no notification centre here to show it in,
// so Show keeps nothing and Activated (a press on the toast or its button) is never raised.
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        private readonly global::System.Xml.XmlDocument document = new global::System.Xml.XmlDocument();

        /// <summary>Throws on text that is not well-formed XML.</summary>
        public void LoadXml(string xml)
        {
            document.LoadXml(xml);
        }
    }
}

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }

        public event TypedEventHandler<ToastNotification, object> Activated;
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }
    }
}
