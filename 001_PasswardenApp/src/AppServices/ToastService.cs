using System;
using System.Security;
using Passwarden.App.Helpers;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Passwarden.App.AppServices
{
    public class ToastService
    {
        public ToastService()
        {
        }

        /// <summary>
        /// Shows a Windows toast; a press on it launches the app with "from_toast" when it is not
        /// running. The image and the button are left out when not given; the button calls back.
        /// </summary>
        public void SendToast(string title, string description, string imagePath, Action buttonCallback)
        {
            var image = imagePath == null ? "" : $"<image placement=\"appLogoOverride\" src=\"{SecurityElement.Escape(imagePath)}\"/>";
            var button = buttonCallback == null ? "" : $"<actions><action content=\"{SecurityElement.Escape("OK_BUTTON".GetLocalizedString())}\" arguments=\"from_toast\"/></actions>";
            var content = new XmlDocument();
            content.LoadXml($"<toast launch=\"from_toast\"><visual><binding template=\"ToastGeneric\"><text>{SecurityElement.Escape(title)}</text><text>{SecurityElement.Escape(description)}</text>{image}</binding></visual>{button}</toast>");
            var toast = new ToastNotification(content);
            if (buttonCallback != null)
            {
                toast.Activated += (sender, args) =>
                {
                    buttonCallback();
                };
            }
            ToastNotificationManager.CreateToastNotifier("Passwarden.App").Show(toast);
        }
    }
}
