using System.Collections.Generic;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for UpgradeToMDDialog.xaml: the user picks the plan alone or the bundle
    /// of the same period; Continue opens the chosen one's store page.
    /// </summary>
    public partial class UpgradeToMDDialog : DialogBase
    {
        public UpgradeToMDDialog(PurchaseItem purchase, PurchaseItem monoPurchase, IEnumerable<MonoProduct> monoProducts) : base(true)
        {
            var viewModel = new UpgradeToMDDialogViewModel(this, purchase, monoPurchase, monoProducts);
            DataContext = viewModel;
            InitializeComponent();
            PlansList.ItemsSource = new[] { viewModel.PasswardenItem, viewModel.MonoItem };
        }
    }
}
