using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Passwarden.App.Models;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// A wizard: the titles of its steps in a row and the content of the current step below.
    /// Built in code, not XAML, so that the steps' content can hold elements named in the page using it.
    /// </summary>
    public class HorizontalStepper : UserControl
    {
        public static readonly DependencyProperty CurrentStepProperty = DependencyProperty.Register(nameof(CurrentStep), typeof(StepItem), typeof(HorizontalStepper), new PropertyMetadata(null));

        public ObservableCollection<StepItem> Steps { get; } = new ObservableCollection<StepItem>();

        public StepItem CurrentStep
        {
            get { return (StepItem)GetValue(CurrentStepProperty); }
            private set { SetValue(CurrentStepProperty, value); }
        }

        public HorizontalStepper()
        {
            Steps.CollectionChanged += (sender, e) =>
            {
                if (CurrentStep == null)
                {
                    CurrentStep = Steps.Count > 0 ? Steps[0] : null;
                }
            };
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var titles = new ItemsControl { ItemsSource = Steps, DisplayMemberPath = nameof(StepItem.Title), ItemsPanel = new ItemsPanelTemplate(panel) };
            DockPanel.SetDock(titles, Dock.Top);
            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding("CurrentStep.Content") { Source = this });
            Content = new DockPanel { Children = { titles, content } };
        }

        /// <summary>
        /// Moves to the next step; false when the current step is the last one.
        /// </summary>
        public bool Step()
        {
            var next = Steps.IndexOf(CurrentStep) + 1;
            if (next >= Steps.Count)
            {
                return false;
            }
            CurrentStep = Steps[next];
            return true;
        }
    }
}
