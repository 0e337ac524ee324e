/*
 * Shows pages in a single ContentControl, mapping each view-model type to a page type registered
 * through Configure and creating the page instance on first use. Initialize must supply the
 * ContentControl before any Navigate, since navigation reads and replaces its Content. When the
 * current and target pages belong to different ShellNavigationPart groups, Navigate raises
 * BeforePartChanged before the swap and PartChanged after it. Navigated fires once the new page
 * has loaded. The clear methods drop a cached page instance but keep its registration, so the next
 * Navigate builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MetroLog;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using UAM_WPF;

namespace Passwarden.App.AppServices
{
    [ExcludeFromCodeCoverage]
    public class ShellNavigationService : IShellNavigationService
    {
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<ShellNavigationService>();

        public event CustomNavigatedEventHandler Navigated;
        public event Action<ShellNavigationPart, ShellNavigationPart> PartChanged;
        public event Action<ShellNavigationPart, ShellNavigationPart> BeforePartChanged;

        #region DI VMType and ViewType instead of Xaml binding
        
        public ContentControl ContentControl { get; private set; }
        /// <summary>
        /// Maps a view-model type to its page type and cached page; the page is null until first
        /// navigation or after a clear.
        /// </summary>
        private Dictionary<Type, (Type Type, Control Instance)> staticPages;

        /// <summary>
        /// Groups view-model types into parts; a type in no group yields the default
        /// ShellNavigationPart value from the FirstOrDefault lookups in Navigate.
        /// </summary>
        readonly Dictionary<ShellNavigationPart, Type[]> partTypes = new Dictionary<ShellNavigationPart, Type[]>
        {
            [ShellNavigationPart.Master] = new[] {typeof(MasterPassEnterViewModel), typeof(MasterPassCreationViewModel), typeof(MasterPassRecoveryViewModel)},
            [ShellNavigationPart.External] = new[] { typeof(ExternalNavigationViewModel)}
        };

        public ShellNavigationService()
        {
            this.staticPages = new Dictionary<Type, (Type Type, Control Instance)>();
        }

        public void Initialize(ContentControl contentControl)
        {
            this.ContentControl = contentControl;
        }

        public void Navigate<TViewModel>(object param = null)
        {
            this.Navigate(typeof(TViewModel), param);
        }

        public void Navigate(Type VMType, object param = null)
        {
            if (staticPages.TryGetValue(VMType, out var quad))
            {//page has been created before
                // The entry is a value tuple, so quad is a copy; the new instance is stored by
                // removing the entry and adding it back.
                if (quad.Instance == null)
                {
                    //clear recreate
                    staticPages.Remove(VMType);
                    quad.Instance = (Control)Activator.CreateInstance(quad.Type);
                    if (quad.Instance is UAMPageContainer tContainer)
                    {
                        tContainer.OnNavigated(param);
                    }
                    staticPages.Add(VMType, quad);
                }

                // Example: with the MasterPassEnterViewModel page shown and
                // ExternalNavigationViewModel as target, oldPart is Master and newPart External,
                // so BeforePartChanged fires, the page is swapped, then PartChanged fires.
                var oldPart = partTypes.FirstOrDefault(cur => cur.Value.Contains(this.GetVMTypeByPage(this.ContentControl.Content as UserControl))).Key;
                var newPart = partTypes.FirstOrDefault(cur => cur.Value.Contains(VMType)).Key;

                if (oldPart != newPart)
                    BeforePartChanged?.Invoke(oldPart, newPart);

                this.InternalNavigate(quad.Instance, param);

                if (oldPart != newPart)
                    PartChanged?.Invoke(oldPart, newPart);
            }
            else
            {
                var oldPart = partTypes.FirstOrDefault(cur => cur.Value.Contains(this.GetVMTypeByPage(this.ContentControl.Content as UserControl))).Key;
                var newPart = partTypes.FirstOrDefault(cur => cur.Value.Contains(VMType)).Key;

                if (oldPart != newPart)
                    BeforePartChanged?.Invoke(oldPart, newPart);

                // An unregistered type is instantiated itself and must be a Control; this page is
                // not cached, so each such navigation builds a new one.
                Control instance = (Control)Activator.CreateInstance(VMType);

                if (instance is UAMPageContainer tContainer)
                {
                    tContainer.OnNavigated(param);
                }

                this.InternalNavigate(instance, param); 
                
                if (oldPart != newPart)
                    PartChanged?.Invoke(oldPart, newPart);
            }
        }

        private void InternalNavigate(Control pageInstance, object param = null)
        {
            // When the shown content and the new page give the same ToString result, the content
            // stays and Navigated is not raised.
            if (ContentControl?.Content?.ToString() == pageInstance?.ToString())
                return;

            ContentControl.Content = pageInstance;
            // Declared before being assigned so the handler can remove itself, making Navigated
            // fire once for this navigation rather than on every later Loaded.
            RoutedEventHandler onInstanceLoaded = null;
            onInstanceLoaded = (s, e) =>
            {
                Navigated?.Invoke(new CustomNavigationArgs(pageInstance, param));
                pageInstance.Loaded -= onInstanceLoaded;
            };
            pageInstance.Loaded += onInstanceLoaded;
        }

        public void Configure(Type VMType, Type pageType)
        {
            // Registering the same view-model type twice throws ArgumentException; the entry
            // starts without an instance.
            lock (this.staticPages)
            {
                if (this.staticPages.ContainsKey(VMType))
                    throw new ArgumentException(string.Format("ExceptionNavigationServiceExKeyIsInNavigationService", pageType.ToString()));
                this.staticPages.Add(VMType, (pageType, null));
            }
        }

        public void ClearPageFromDictionary<TViewModel>()
        {
            Type VMType = typeof(TViewModel);
            this.InternalClearPageFromDictionary(VMType);
        }

        public void ClearMasterPages()
        {
            // Clears the cached pages of the three master-password view models.
            foreach (var type in partTypes.FirstOrDefault(cur => cur.Key == ShellNavigationPart.Master).Value)
            {
                this.InternalClearPageFromDictionary(type);
            }
        }

        private void InternalClearPageFromDictionary(Type VMType)
        {
            // Only an entry with a cached instance changes. A UserControl instance has its
            // bindings and data context cleared and the entry is added back with a null instance,
            // while other controls are added back as they were.
            if (staticPages.TryGetValue(VMType, out var pageTypeInstanceTrio) && pageTypeInstanceTrio.Instance != null)
            {
                staticPages.Remove(VMType);
                if (pageTypeInstanceTrio.Instance is UserControl userControl)
                {
                    userControl.ClearBindings();
                    userControl.DataContext = null;
                    pageTypeInstanceTrio.Instance = null;
                }
                staticPages.Add(VMType, pageTypeInstanceTrio);
            }
        }

        /// <summary>
        /// Finds the view-model type registered for the page's type, or null when no page is shown.
        /// </summary>
        private Type GetVMTypeByPage(UserControl page)
        {
            if (page == null)
                return null;

            var current = staticPages.FirstOrDefault(cur => cur.Value.Type == page.GetType());

            if (!current.Equals(default(KeyValuePair<Type, (Type Type, object Instance)>)))
                return current.Key;
            else
                return null;
        }

        #endregion DI VMType and ViewType instead of Xaml binding
    }
}
