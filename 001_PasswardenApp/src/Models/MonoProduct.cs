/*
 * Builds a bindable display model that pairs a product display name with a 16-pixel-wide icon
 * image, chosen by a fixed key passed to the constructor. Both properties go through Set from
 * PropertyChangedBase, so bound views refresh when either changes. The parameterless constructor,
 * or a key that matches no case, leaves both properties null.
 */
using System.Windows.Controls;

using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class MonoProduct : PropertyChangedBase
    {
        /// <summary>
        /// One width is shared by every icon; the field is static and not readonly, so changing it
        /// affects only icons created afterwards.
        /// </summary>
        private static int productWidth = 16;

        protected Image productIcon;
        public Image ProductIcon
        {
            get => productIcon;
            set
            {
                Set(ref productIcon, value);
            }
        }

        protected string productName; 
        public string ProductName
        {
            get => productName;
            set
            {
                Set(ref productName, value);
            }
        }

        public MonoProduct()
        { }

        public MonoProduct(string product)
        {
            // Keys match exactly and case-sensitively, and there is no default branch, so any
            // other string leaves the name and icon null.
            switch (product)
            {
                case "passwarden":
                    ProductName = "Passwarden®";
                    // Each case creates a new Image element per instance, because a WPF element
                    // can have only one parent and cannot be shown in two places.
                    ProductIcon = new Image() { Width = productWidth, Source = IconsHelper.GetDrawingImage("MonoProductPasswardenIcon") };
                    break;
                case "vpn":
                    ProductName = "VPN Unlimited®";
                    ProductIcon = new Image() { Width = productWidth, Source = IconsHelper.GetDrawingImage("MonoProductVPNUIcon") };
                    break;
                case "firewall_sa":
                    ProductName = "DNS Firewall";
                    ProductIcon = new Image() { Width = productWidth, Source = IconsHelper.GetDrawingImage("MonoProductDNSFirewallIcon") };
                    break;
                case "smartdns":
                    ProductName = "Smart DNS";
                    ProductIcon = new Image() { Width = productWidth, Source = IconsHelper.GetDrawingImage("MonoProductSmartDNSIcon") };
                    break;
                case "browser":
                    ProductName = "Private Browser";
                    ProductIcon = new Image() { Width = productWidth, Source = IconsHelper.GetDrawingImage("MonoProductPrivateBrowserIcon") };
                    break;
            }
        }
    }
}
