using System;

namespace Passwarden.App.AppServices
{
    public class ToastService
    {
        public ToastService()
        {
        }

        /// <summary>
        /// All arguments are accepted and nothing is shown.
        /// </summary>
        public void SendToast(string title, string description, string imagePath, Action buttonCallback)
        {
        }
    }
}
