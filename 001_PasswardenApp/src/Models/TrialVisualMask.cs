/*
 * Holds the WPF pieces of one trial highlight: the main and XOR rectangle geometries, plus the tip
 * container, arrow, text block, text border and next button. All properties are get-only and are
 * stored unchanged and unchecked from the constructor arguments, so the object cannot be altered
 * after construction.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Passwarden.App.Models
{
    public class TrialVisualMask
    {
        public RectangleGeometry MainMask { get; }
        public RectangleGeometry XorMask { get; }
        public Grid TipContainer { get; }
        public Image TipArrow { get; }
        public TextBlock TipTextBlock { get; }
        public Border TipTextBlockBorder { get; }
        public Button TipNextButton { get; }

        public TrialVisualMask(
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
