/*
 * A subclass of PurchaseItem that adds no members and differs only by type.
 */
namespace Passwarden.App.Models
{
    public class PurchaseFamilyItem : PurchaseItem
    {
    }
}
