using MahApps.Metro.Controls;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// InitializeService takes the menu item collections (the items and the options) that the
    /// counters are written into, so it must run before the Update methods can reach any items.
    /// </summary>
    public interface ICountersService
    {
        void UpdateCategoryCounters();

        /// <summary>
        /// The count is passed in by the caller, unlike UpdateCategoryCounters, which takes no
        /// argument.
        /// </summary>
        void UpdateNotificationCounter(int count);

        void UpdateTrashCounter(int count);

        void InitializeService(params HamburgerMenuItemCollection[] externalNavigationItems);

        void UnInitialize();
    }
}
