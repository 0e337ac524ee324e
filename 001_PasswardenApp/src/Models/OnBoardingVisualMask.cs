/*
 * Groups the WPF elements of one onboarding highlight: a main and an XOR rectangle geometry, plus
 * the tip container, arrow, text block, its border and next button. Every property is get-only and
 * takes the matching constructor argument as passed, with no null check, so the set is fixed after
 * creation.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Passwarden.App.Models
{
    public class OnBoardingVisualMask
    {
        public RectangleGeometry MainMask { get; }
        public RectangleGeometry XorMask { get; }
        public Grid TipContainer { get; }
        public Image TipArrow { get; }
        public TextBlock TipTextBlock { get; }
        public Border TipTextBlockBorder { get; }
        public Button TipNextButton { get; }

        public OnBoardingVisualMask(
            RectangleGeometry mainMask,
            RectangleGeometry xorMask,
            Grid tipContainer,
            Image tipArrow,
            TextBlock tipTextBlock,
            Border tipTextBorder,
            Button tipNextButton)
        {
            this.MainMask = mainMask;
            this.XorMask = xorMask;
            this.TipArrow = tipArrow;
            this.TipTextBlock = tipTextBlock;
            this.TipTextBlockBorder = tipTextBorder;
            this.TipNextButton = tipNextButton;
            this.TipContainer = tipContainer;
        }
    }
}
