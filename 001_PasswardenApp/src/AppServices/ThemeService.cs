/*
 * Switches the WPF application between light and dark resource dictionaries and broadcasts
 * ThemeChanged after each real change. The swap works by replacing the Source of the first merged
 * dictionary.
 */
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using System;
using System.Windows;

namespace Passwarden.App.AppServices
{
    public class ThemeService : IThemeService
    {
        private IMessenger messenger;
        private Uri LightThemResourceDictionaryUri;
        private Uri DarkThemResourceDictionaryUri;

        private Theme theme;
        public Theme Theme { get => theme; set
            {
                // Assigning the current theme again neither reloads resources nor sends the
                // message.
                if (theme != value)
                {
                    theme = value;

                    // The theme dictionary must sit at index 0 of MergedDictionaries. A Theme
                    // value other than Light or Dark makes GetThemeResourse return null, and null
                    // is assigned as the source.
                    Application.Current.Resources.MergedDictionaries[0].Source = GetThemeResourse(theme);
                    messenger.SendEx(AppMessages.ThemeChanged);
                }
            }
        }

        public ThemeService(IMessenger messenger) {
            this.messenger = messenger;
            LightThemResourceDictionaryUri = new Uri("/Styles/Themes/Light.xaml", UriKind.Relative);
            DarkThemResourceDictionaryUri = new Uri("/Styles/Themes/Dark.xaml", UriKind.Relative);
        }


        private Uri GetThemeResourse(Theme theme) {
            switch (theme)
            {
                case Theme.Light: return LightThemResourceDictionaryUri;

                case Theme.Dark: return DarkThemResourceDictionaryUri;
            }
            return null;
        }
    }
}
