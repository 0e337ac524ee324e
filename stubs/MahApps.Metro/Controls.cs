// Stand-in for the MahApps.Metro WPF control library: the transitioning content control and the
// text box attached properties the app uses, as plain WPF. The content changes with no animation;
// the attached properties hold their values.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public enum TransitionType
    {
        Default,
        Left,
        Right
    }

    public class TransitioningContentControl : ContentControl
    {
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register(nameof(Transition), typeof(TransitionType), typeof(TransitioningContentControl),
                new FrameworkPropertyMetadata(TransitionType.Default));

        public TransitionType Transition
        {
            get { return (TransitionType)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }
    }

    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper));

        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.RegisterAttached("ButtonContent", typeof(object), typeof(TextBoxHelper));

        public static string GetWatermark(DependencyObject obj)
        {
            return (string)obj.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject obj, string value)
        {
            obj.SetValue(WatermarkProperty, value);
        }

        public static object GetButtonContent(DependencyObject obj)
        {
            return obj.GetValue(ButtonContentProperty);
        }

        public static void SetButtonContent(DependencyObject obj, object value)
        {
            obj.SetValue(ButtonContentProperty, value);
        }
    }
}
