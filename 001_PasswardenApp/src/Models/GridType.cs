/*
 * Grid modes for viewing, editing, or showing trash.
 */
namespace Passwarden.App.Models
{
    public enum GridType
    {
        View,
        Edit,
        Trash
    }
}
