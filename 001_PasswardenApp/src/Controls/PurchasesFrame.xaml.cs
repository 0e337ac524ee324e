/*
 * Exposes a title text and its font size as dependency properties for the control's layout to bind
 * to, with no logic beyond loading its component.
 */
using System.Windows;
using System.Windows.Controls;

namespace Passwarden.App.Controls
{
    public partial class PurchasesFrame : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PurchasesFrame), new PropertyMetadata(null));
        /// <summary>
        /// When the host sets nothing, the title size falls back to 24.0.
        /// </summary>
        public static readonly DependencyProperty TitleFontSizeProperty = DependencyProperty.Register("TitleFontSize", typeof(double), typeof(PurchasesFrame), new PropertyMetadata(24.0));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public double TitleFontSize
        {
            get => (double)GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        public PurchasesFrame()
        {
            InitializeComponent();
        }
    }
}
