/*
 * Adds a CategoryType to the counter navigation item, so a category entry carries its item count
 * and its badge visibility.
 */
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class ExternalNavigationCategoryItem : ExternalNavigationCounterItem
    {
        public CategoryType CategoryType { get; set; }
    }
}
