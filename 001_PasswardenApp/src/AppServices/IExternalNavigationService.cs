/*
 * Navigation for pages hosted in one ContentControl. Configure pairs a view model type with a page
 * type. Navigate then goes by view model type, by generic argument or by a ready page instance,
 * each with an optional parameter.
 */
using System;
using System.Windows.Controls;
using Passwarden.App.Helpers;

namespace Passwarden.App.AppServices
{
    public interface IExternalNavigationService
    {
        ContentControl ContentControl { get; }

        void Navigate(object pageInstance, object parameter = null);

        void Navigate(Type VMType, object parameter = null);

        void Navigate<TViewModel>(object parameter = null);

        void Initialize(ContentControl contentControl);

        void Uninitialize();

        string GetViewModelNameByPage(UserControl page);

        UserControl GetPageByViewMdodel<TViewModel>();

        UserControl GetPageByViewMdodel(Type VMType);

        /// <summary>
        /// Pages can be cleared all at once, or one at a time by generic type.
        /// </summary>
        void ClearExternalNavigationPages();

        void ClearPageFromDictionary<T>();

        void Configure(Type VMType, Type pageType);

        event CustomNavigatedEventHandler Navigated;
    }
}
