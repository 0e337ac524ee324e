/*
 * Event carrying JSON Data, a notification title and text, and a UI flag.
 */
using Newtonsoft.Json.Linq;

namespace Passwarden.App.Helpers
{
    public interface IEvent
    {
        bool IsForUI { get; }

        string GetNotificationText();

        string GetNotificationTitle();

        JObject Data { get; }
    }
}
