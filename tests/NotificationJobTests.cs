using Passwarden.App.AppServices;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// Notifications as the app shows them. (The list, its frames and the event handlers name WPF
    /// types or await the dispatcher, so under Mono only the toast is reached.)
    /// </summary>
    public class NotificationJobTests
    {
        [Fact]
        public void A_toast_whose_title_and_text_hold_markup_characters_is_still_shown()
        {
            // A vault's name or a user's address goes into a toast's text, inside the toast's XML.
            new ToastService().SendToast("Ann & Bob's <vault>", "\"Work\" & <home>", "C:\\a&b.png", null);
        }
    }
}
