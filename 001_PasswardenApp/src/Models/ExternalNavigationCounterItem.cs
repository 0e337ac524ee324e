/*
 * Navigation item with an item count, whose badge visibility is kept in step with that count.
 */
using System.Windows;

namespace Passwarden.App.Models
{
    public class ExternalNavigationCounterItem : ExternalNavigationItem
    {
        private Visibility counterVisibility = Visibility.Collapsed;
        public Visibility CounterVisibility
        {
            get => counterVisibility;
            set => Set(ref counterVisibility, value);
        }

        protected int itemsCount;
        public int ItemsCount
        {
            get => itemsCount;
            set
            {
                Set(ref itemsCount, value);

                // Runs after every assignment, even one that leaves the count unchanged. A count
                // of 3 shows the counter, 0 collapses it, and negative counts also show it.
                CounterVisibility = itemsCount != 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
