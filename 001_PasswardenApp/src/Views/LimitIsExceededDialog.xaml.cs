/*
 * Code-behind for a dialog whose constructor calls the base with false and sets a
 * LimitIsExceededDialogViewModel, built with the dialog itself, as data context before
 * InitializeComponent.
 */
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once HeapView.BoxingAllocation

namespace Passwarden.App.Views
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class LimitIsExceededDialog
    {
        public LimitIsExceededDialog() : base(false)
        {
            this.DataContext = new LimitIsExceededDialogViewModel(this);

            this.InitializeComponent();
        }

    }
}
