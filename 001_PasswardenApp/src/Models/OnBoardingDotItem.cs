using System.Windows.Media;

using Passwarden.App.Helpers;

using UAM_WPF.Helpers;

namespace Passwarden.App.Models
{
    /// <summary>
    /// Models one step-indicator dot whose FillBrush switches between a light hex colour and
    /// transparent. GetDotItems creates a set of dots that all start unselected.
    /// </summary>
    public class OnBoardingDotItem : PropertyChangedBase
    {
        private Brush fillBrush;
        public Brush FillBrush
        {
            get => fillBrush;
            set
            {
                Set(ref fillBrush, value);
            }
        }

        public OnBoardingDotItem()
        {
            // The static brushes are initialized before any instance is constructed, so this never
            // assigns null.
            ChangeStateToUnselected();
        }

        public static OnBoardingDotItem[] GetDotItems()
        {
            // Each call returns six new, independent dots, so selecting one in one set does not
            // affect any other set.
            return new OnBoardingDotItem[] { new OnBoardingDotItem(), new OnBoardingDotItem(), new OnBoardingDotItem(), new OnBoardingDotItem(), new OnBoardingDotItem(), new OnBoardingDotItem() };
        }

        /// <summary>
        /// These brushes are shared by every dot, so only the reference is swapped and no brush is
        /// allocated per state change.
        /// </summary>
        private static Brush selectedFIllBrush = "#E4EAF0".GetBrushFromHex();
        private static Brush unselectedFillBrush = new SolidColorBrush(Colors.Transparent);

        public void ChangeStateToSelected()
        {
            FillBrush = selectedFIllBrush;
        }

        public void ChangeStateToUnselected()
        {
            FillBrush = unselectedFillBrush;
        }
    }
}
