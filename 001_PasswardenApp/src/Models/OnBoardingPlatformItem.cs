/*
 * Describes one platform entry for an onboarding screen: a title, a 17×17 image whose source is a
 * vector drawing from the application's resources, a store or site address, and the platform value
 * it was built from. The constructor fills all of these from the platform in one switch. The two
 * static factories return fixed groups of freshly built entries, one for browser extensions and
 * one for other platforms. Title and Icon go through the base Set helper with their property
 * names, while Uri and Platform are set only in the constructor.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class OnBoardingPlatformItem : PropertyChangedBase
    {
        private string title;
        private Image icon;

        public string Title {
            get { return title; }
            set {
                this.Set(ref title, value, "Title");
            }
        }

        public Image Icon {
            get { return icon; }
            set {
                this.Set(ref icon, value, "Icon");
            }
        }

        public string Uri { get; private set; }

        public PlatformEnum Platform { get; private set; }

        public OnBoardingPlatformItem(PlatformEnum platform)
        {
            Platform = platform;
            // The enum name is the default title, and only the WebApp case replaces it, with a
            // localized string.
            Title = platform.ToString();
            // The image is created before the switch so each case only has to fill in its Source.
            Icon = new Image {
                Width = 17,
                Height = 17
            };

            // A platform value with no case here keeps its enum-name title and leaves Uri and the
            // image source unset. Each lookup needs a running WPF Application, and a resource of
            // another type under that key makes the DrawingImage cast throw.
            switch (platform) {
                case PlatformEnum.Chrome: {
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingChromeIcon"];
                    Uri = "https://chrome.google.com/webstore/detail/passwarden-by-zalsator-%E2%80%93/hlcjpjebakkiaolkpceofenleehjgeca";
                } break;

                case PlatformEnum.Firefox: {
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingFirefoxIcon"];
                    Uri = "https://addons.mozilla.org/en-US/firefox/addon/passwarden-password-manager/";
                } break;

                case PlatformEnum.Edge: {
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingEdgeIcon"];
                    Uri = "https://microsoftedge.microsoft.com/addons/detail/passwarden-%D0%BE%D1%82-zalsator-%E2%80%93/jappahmbjadeffilgnfiofdpcoodcjbg";
                } break;

                case PlatformEnum.iOS: {
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingIOSIcon"];
                    Uri = "https://apps.apple.com/us/app/id1503642685";
                } break;

                case PlatformEnum.macOS: {
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingMacOSIcon"];
                    // This is the same address as the iOS case, so both entries open one page.
                    Uri = "https://apps.apple.com/us/app/id1503642685";
                } break;

                case PlatformEnum.Android: {
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingAndroidIcon"];
                    Uri = "https://play.google.com/store/apps/details?id=com.zalsator.passwarden";
                } break;

                case PlatformEnum.WebApp: {
                    Title = "WEBAPP".GetLocalizedString();
                    Icon.Source = (DrawingImage) System.Windows.Application.Current.Resources["OnBoardingWebAppIcon"];
                    Uri = "https://passwarden.example/";
                } break;
            }
        }

        /// <summary>
        /// Returns three browser entries in the order Chrome, Firefox, Edge, as new instances on
        /// each call.
        /// </summary>
        public static OnBoardingPlatformItem[] GetExtensionItems()
        {
            return new OnBoardingPlatformItem[] {
                new OnBoardingPlatformItem(PlatformEnum.Chrome),
                new OnBoardingPlatformItem(PlatformEnum.Firefox),
                new OnBoardingPlatformItem(PlatformEnum.Edge)
            };
        }

        /// <summary>
        /// Returns four entries in the display order iOS, Android, WebApp, macOS, built anew on
        /// each call.
        /// </summary>
        public static OnBoardingPlatformItem[] GetPlatformItems()
        {
            return new OnBoardingPlatformItem[] {
                new OnBoardingPlatformItem(PlatformEnum.iOS),
                new OnBoardingPlatformItem(PlatformEnum.Android),
                new OnBoardingPlatformItem(PlatformEnum.WebApp),
                new OnBoardingPlatformItem(PlatformEnum.macOS)
            };
        }
    }
}
