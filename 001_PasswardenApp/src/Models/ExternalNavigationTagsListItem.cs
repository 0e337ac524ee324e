/*
 * Navigation entry holding a collection of tags and the selected one, and announcing selection
 * changes through SelectedVaultChanged.
 */
using System;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.ViewModels;
using System.Collections.ObjectModel;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class ExternalNavigationTagsListItem : ExternalNavigationItem
    {
        ObservableCollection<ExternalNavigationTag> tags;
        public ObservableCollection<ExternalNavigationTag> Tags
        {
            get => tags;
            set => Set(ref tags, value);
        }

        ExternalNavigationTag selectedTag;
        public ExternalNavigationTag SelectedTag
        {
            get => selectedTag;
            set
            {
                Set(ref selectedTag, value);
                // Raised after every assignment, even when the same tag or null is assigned again,
                // so handlers must tolerate repeats.
                SelectedVaultChanged?.Invoke();
            }
        }

        public event Action SelectedVaultChanged;
    }
}
