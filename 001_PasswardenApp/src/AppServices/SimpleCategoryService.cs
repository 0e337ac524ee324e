/*
 * Builds five category pages, one each for all items, accounts, secure notes, payments and
 * personal info, each bound to a SimpleCategoryViewModel for its category. Initialize replaces the
 * list with new pages on every call. UnInitialize empties the list and needs Initialize to have
 * run first, because the list is null until then.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;

namespace Passwarden.App.AppServices
{
    [ExcludeFromCodeCoverage]
    public class SimpleCategoryService : ISimpleCategoryService
    {
        public List<SimpleCategoryPage> SimpleCategoryPages { get; private set; }

        public void Initialize()
        {
            this.InitializeSimpleCategoryPages();
        }

        public void UnInitialize()
        {
            SimpleCategoryPages.Clear();
        }

        private void InitializeSimpleCategoryPages()
        {
            this.SimpleCategoryPages = new List<SimpleCategoryPage>
            {
                new SimpleCategoryPage() { DataContext = new SimpleCategoryViewModel(CategoryType.AllItems)},
                new SimpleCategoryPage() { DataContext = new SimpleCategoryViewModel(CategoryType.Accounts)},
                new SimpleCategoryPage() { DataContext = new SimpleCategoryViewModel(CategoryType.SecureNotes)},
                new SimpleCategoryPage() { DataContext = new SimpleCategoryViewModel(CategoryType.Payments)},
                new SimpleCategoryPage() { DataContext = new SimpleCategoryViewModel(CategoryType.PersonalInfo)}
            };
        }
    }
}
