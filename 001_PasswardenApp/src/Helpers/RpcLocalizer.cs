/*
 * Adapts string lookup to the RPC client's localizer interface by treating each argument as a
 * resource key and trying the app's strings before the shared UAM strings.
 */
using UAM_WPF.Helpers;

namespace Passwarden.App.Helpers
{
    public class RpcLocalizer : RpcClient.Rpc.IRpcServiceLocalizer
    {
        public string GetLocalized(string arg)
        {
            var localized = arg.GetLocalizedString();
            // An empty result or the key echoed back unchanged counts as not found.
            if (string.IsNullOrEmpty(localized) || localized == arg)
            {
                // try common assembly
                localized = arg.GetUAMLocalizedString();
            }

            return localized;
        }

        public string GetLocalizedWithArg(string arg, string value)
        {
            var localized = arg.GetUAMLocalizedStringWithArg(value);

            // Same not-found test as GetLocalized.
            if (string.IsNullOrEmpty(localized) || localized == arg)
            {
                // try common assembly
                localized = arg.GetUAMLocalizedStringWithArg(value);
            }

            return localized;
        }
    }
}
