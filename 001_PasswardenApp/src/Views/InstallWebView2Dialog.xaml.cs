/*
 * Code-behind for a dialog that passes false to its DialogBase constructor and sets a new
 * InstallWebView2DialogViewModel, given the dialog itself, as its data context before the XAML
 * components load.
 */
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

// ReSharper disable HeapView.DelegateAllocation

namespace Passwarden.App.Views
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class InstallWebView2Dialog : Helpers.DialogBase
    {
        private InstallWebView2DialogViewModel viewModel => this.DataContext as InstallWebView2DialogViewModel;

        public InstallWebView2Dialog() : base(false)
        {
            this.DataContext = new InstallWebView2DialogViewModel(this);

            this.InitializeComponent();
        }
    }
}
