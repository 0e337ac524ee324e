/*
 * Sort orders: by content type then title, by update date, or none.
 */
using System.Windows;

namespace Passwarden.App.Controls
{
    public enum SortType
    {
        ContentTypeAndTitle,
        UpdatedDate,
        None
    }
}
