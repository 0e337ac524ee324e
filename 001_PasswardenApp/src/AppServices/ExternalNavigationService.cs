/*
 * Hosts page navigation inside a ContentControl supplied through Initialize. Configure maps each
 * view model type to a page type. Navigating by view model type creates one page for that type the
 * first time, caches it, shows it as the control's content and raises Navigated. A cached page
 * stays until it is cleared: its bindings and DataContext are dropped and its slot is reset to
 * null, so the next navigation builds a fresh page. Navigation does nothing until Initialize runs,
 * and a view model type resolves to nothing until it has been configured.
 */
using Passwarden.App.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.Views;
using Passwarden.App.ViewModels;

namespace Passwarden.App.AppServices
{
    public class ExternalNavigationService : IExternalNavigationService
    {
        public ContentControl ContentControl { get; private set; }
        /// <summary>
        /// Starts as an empty delegate so it can be raised without a null check;
        /// ClearExternalNavigationPages resets it to the same state, which drops every subscriber.
        /// </summary>
        public event CustomNavigatedEventHandler Navigated = delegate { };

        // Dictionary for pages that was added using the 'Configure' method and shouldn't be deleted
        private readonly Dictionary<Type, (Type, object)> staticPages = new Dictionary<Type, (Type, object)>();

        public void Initialize(ContentControl contentControl)
        {
            ContentControl = contentControl;
        }

        public void Uninitialize()
        {
            ContentControl = null;
        }

        public void Navigate(object pageInstance, object param = null)
        {
            // With no host control, for example after Uninitialize, the call is silently ignored.
            if (ContentControl == null)
                return;

            // While a SelectedProblemsPage is showing, the new page is set and Navigated is raised
            // even when it is the same instance, unlike the path below.
            if (ContentControl.Content is SelectedProblemsPage)
            {
                ContentControl.Content = pageInstance;
                Navigated(new CustomNavigationArgs(pageInstance, param));
                return;
            }

            // Reference comparison: navigating to the page already shown does nothing and raises
            // no event.
            if (ContentControl.Content != pageInstance)
            {
                try
                {
                    ContentControl.Content = pageInstance;
                    Navigated(new CustomNavigationArgs(pageInstance, param));
                }
                catch (Exception ex)
                {
                    ContentControl.Content = pageInstance;
                    Navigated(new CustomNavigationArgs(pageInstance, param));
                }
            }
        }

        public void Navigate<TViewModel>(object parameter = null)
        {
            Navigate(typeof(TViewModel), parameter);
        }

        public void Navigate(Type VMType, object parameter = null)
        {
            (Type, object) navigatePage;
            // An unregistered view model type is ignored without error.
            if (staticPages.TryGetValue(VMType, out navigatePage))
            {
                // The page is built with its parameterless constructor. The entry is removed and
                // re-added because the tuple is a value copy, so changing navigatePage alone would
                // not update the dictionary.
                if (navigatePage.Item2 == null)
                {
                    staticPages.Remove(VMType);
                    navigatePage.Item2 = Activator.CreateInstance(navigatePage.Item1);
                    staticPages.Add(VMType, navigatePage);
                }
                Navigate(navigatePage.Item2, parameter);
            }
        }

        /// <summary>
        /// Configure navigate service to search UserControl page by view model type.
        /// </summary>
        public void Configure(Type VMType, Type pageType)
        {
            lock (staticPages)
            {
                // A view model type may be registered only once; a second Configure with the same
                // type throws ArgumentException.
                if (staticPages.ContainsKey(VMType))
                    throw new ArgumentException(
                        string.Format("ExceptionNavigationServiceExKeyIsInNavigationService", pageType.ToString()));

                staticPages.Add(VMType, (pageType, null));
            }
        }

        public string GetViewModelNameByPage(UserControl page)
        {
            if (page == null)
                return null;
            // Matches the page's exact runtime type against registered page types, so a subclass
            // of a registered page is not found.
            var values = staticPages.Where((cur) => cur.Value.Item1 == page.GetType()).FirstOrDefault();

            // When nothing matches, FirstOrDefault yields a default pair with a null key, so
            // comparing against a default pair detects the miss.
            if (!values.Equals(new KeyValuePair<Type, (Type, object)>()))
                return values.Key.FullName;
            else
                return null;
        }

        public UserControl GetPageByViewMdodel<TViewModel>()
        {
            return GetPageByViewMdodel(typeof(TViewModel));
        }

        public UserControl GetPageByViewMdodel(Type VMType)
        {
            (Type, object) navigatePage;
            // Uses the same lazy creation and re-add as Navigate(Type, object).
            if (staticPages.TryGetValue(VMType, out navigatePage))
            {
                if (navigatePage.Item2 == null)
                {
                    staticPages.Remove(VMType);
                    navigatePage.Item2 = Activator.CreateInstance(navigatePage.Item1);
                    staticPages.Add(VMType, navigatePage);
                }
            }

            // For an unregistered type, navigatePage stays default with a null instance, so null
            // is returned; a registered page type that is not a UserControl also gives null.
            return navigatePage.Item2 as UserControl;
        }
        public void ClearPageFromDictionary<TViewModel>()
        {
            var VMType = typeof(TViewModel);
            InternalClearPageFromDictionary(VMType);
        }
        public void ClearExternalNavigationPages()
        {
            // Only these view model types are cleared; other registrations keep their cached
            // pages.
            Type[] pageWithViewModels = { typeof(NotificationsViewModel),
                                            typeof(InternalDashboardViewModel),
                                            typeof(SelectedProblemsViewModel),
                                            typeof(PurchasesViewModel),
                                            typeof(TrashViewModel),
                                            typeof(SettingsViewModel) };

            foreach (var pageVMType in pageWithViewModels)
            {
                InternalClearPageFromDictionary(pageVMType);
            }

            Navigated = delegate { };
        }

        /// <summary>
        /// Clear view from one page in dictionary.
        /// </summary>
        /// <param name="VMType">View Model Type which View Model that need to clear.</param>
        private void InternalClearPageFromDictionary(Type VMType)
        {//clear view for one ViewModel
            (Type, object) navigatePage;
            // Entries whose page was never created are left as they are.
            if (staticPages.TryGetValue(VMType, out navigatePage) && navigatePage.Item2 != null)
            {
                staticPages.Remove(VMType);

                var pageUI = navigatePage.Item2 as UserControl;
                if (pageUI != null)//page still exist
                {
                    // Bindings are cleared and the DataContext nulled so the page is detached from
                    // its view model before the cached reference is dropped.
                    pageUI.ClearBindings();
                    pageUI.DataContext = null;
                    navigatePage.Item2 = null;
                }
                // Re-adds the registration with a null instance, so the page type stays configured
                // and a later navigation recreates it.
                staticPages.Add(VMType, navigatePage);
            }
        }
    }
}
