// Plain stand-in for the sign-in UI library's string lookup. The library's own string table is
// not here: a key is looked up in the running app's string table (a resource named
// *.Strings.Translation in the entry assembly) and reads as itself when it is not there.
using System;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace UAM_WPF.Helpers
{
    public static class StringExtensions
    {
        private static readonly Lazy<ResourceManager> Table = new Lazy<ResourceManager>(() =>
        {
            var app = Assembly.GetEntryAssembly();
            var name = app?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".Strings.Translation.resources", StringComparison.Ordinal));
            return name == null ? null : new ResourceManager(name.Substring(0, name.Length - ".resources".Length), app);
        });

        /// <summary>The text of key; an argument, if given, goes where the text has %s or {0}.</summary>
        public static string GetUAMLocalizedString(this string key, params object[] args)
        {
            return args.Length == 0 ? Lookup(key) ?? key : key.GetUAMLocalizedStringWithArg(args[0]?.ToString());
        }

        public static string GetUAMLocalizedStringWithArg(this string key, string arg)
        {
            return Lookup(key)?.Replace("%s", arg).Replace("{0}", arg) ?? key;
        }

        private static string Lookup(string key)
        {
            try
            {
                var text = Table.Value?.GetString(key);
                return string.IsNullOrEmpty(text) ? null : text;
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
