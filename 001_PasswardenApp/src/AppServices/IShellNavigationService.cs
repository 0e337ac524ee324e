/*
 * Shell navigation within one ContentControl, with page types paired to view model types through
 * Configure. PartChanged and BeforePartChanged each pass two ShellNavigationPart values, Master or
 * External.
 */
using System;
using System.Windows.Controls;
using Passwarden.App.Helpers;

namespace Passwarden.App.AppServices
{
    public interface IShellNavigationService
    {
        ContentControl ContentControl { get; }

        void Navigate(Type VMType, object param = null);

        void Navigate<TViewModel>(object param = null);

        void Initialize(ContentControl ContentControl);

        void ClearMasterPages();

        void ClearPageFromDictionary<T>();

        void Configure(Type VMType, Type pageType);

        event CustomNavigatedEventHandler Navigated;

        event Action<ShellNavigationPart, ShellNavigationPart> PartChanged;

        event Action<ShellNavigationPart, ShellNavigationPart> BeforePartChanged;
    }
}
