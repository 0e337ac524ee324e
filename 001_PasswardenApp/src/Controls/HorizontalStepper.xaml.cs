using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.Models;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// A wizard: the titles of its steps in a row and the content of the current step below.
    /// </summary>
    public partial class HorizontalStepper : UserControl
    {
        public static readonly DependencyProperty CurrentStepProperty = DependencyProperty.Register(nameof(CurrentStep), typeof(StepItem), typeof(HorizontalStepper), new PropertyMetadata(null));

        public ObservableCollection<StepItem> Steps { get; } = new ObservableCollection<StepItem>();

        public StepItem CurrentStep
        {
            get => (StepItem)GetValue(CurrentStepProperty);
            private set => SetValue(CurrentStepProperty, value);
        }

        public HorizontalStepper()
        {
            Steps.CollectionChanged += (sender, e) => CurrentStep ??= Steps.Count > 0 ? Steps[0] : null;
            InitializeComponent();
        }

        /// <summary>
        /// Moves to the next step; false when the current step is the last one.
        /// </summary>
        public bool Step()
        {
            var next = Steps.IndexOf(CurrentStep) + 1;
            if (next >= Steps.Count)
                return false;
            CurrentStep = Steps[next];
            return true;
        }
    }
}
