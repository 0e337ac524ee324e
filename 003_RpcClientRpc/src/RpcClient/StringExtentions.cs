using System;
using System.Resources;
using System.Text;

namespace RpcClient
{
    internal static class StringExtentions
    {
        /// <summary>
        /// Never throws: a failed type or resource lookup, or a missing or empty entry, yields the
        /// key itself. args is never used.
        /// </summary>
        public static string GetLocalizedString(this string resourceKey, params object[] args)
        {
            string toReturn = string.Empty;
            string resourceFileName = "Passwarden.App.Strings.Translation";
            try
            {
                // The table is the app's: its type is named with the app's assembly. Without the
                // app, type.Assembly throws and the catch returns the key.
                Type type = Type.GetType(resourceFileName + ", Passwarden.App");

                // Create new ResourceManager
                ResourceManager resourceManager = new ResourceManager(resourceFileName, type.Assembly);
                // The GetString method retrieves the value of the specified ResourceKey
                // from the resource file that was most recently loaded for the current user interface (UI) culture
                toReturn = resourceManager.GetString(resourceKey);

                if (string.IsNullOrEmpty(toReturn))
                {
                    toReturn = resourceKey;
                }
            }
            catch
            {
                toReturn = resourceKey;
            }

            return toReturn;
        }
        /// <summary>
        /// Replaces every "%s", or if there is none every "{0}", with argss; args is never used.
        /// </summary>
        public static string GetLocalizedStringWithArg(this string resourceKey, string argss, params object[] args)
        {
            string toReturn = string.Empty;
            string resourceFileName = "Passwarden.App.Strings.Translation";
            try
            {
                Type type = Type.GetType(resourceFileName + ", Passwarden.App");

                // Create new ResourceManager
                ResourceManager resourceManager = new ResourceManager(resourceFileName, type.Assembly);
                // The GetString method retrieves the value of the specified ResourceKey
                // from the resource file that was most recently loaded for the current user interface (UI) culture
                toReturn = resourceManager.GetString(resourceKey);

                // A missing entry makes toReturn null, so Contains throws and the catch returns
                // the key; the empty check below therefore catches only empty entries.
                if (toReturn.Contains("%s"))
                {
                    toReturn = toReturn.Replace("%s", argss);
                }
                else if (toReturn.Contains("{0}"))
                {
                    toReturn = toReturn.Replace("{0}", argss);
                }

                if (string.IsNullOrEmpty(toReturn))
                {
                    toReturn = resourceKey;
                }
            }
            catch
            {
                toReturn = resourceKey;
            }

            return toReturn;
        }
    }
}
