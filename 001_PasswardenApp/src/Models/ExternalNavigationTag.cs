/*
 * Navigation entry for one tag. It is filled from a TagsModelRpc record plus the vault IDs the tag
 * relates to, and it keeps its own count and a boolean counter visibility.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models
{
    public class ExternalNavigationTag : ExternalNavigationItem
    {
        private string tag;
        public string Tag
        {
            get => tag;
            set => Set(ref tag, value);
        }

        public string TagIconColor { get; set; }

        public List<string> VaultUUIds { get; set; }

        public string VaultUUId { get; set; }

        private int itemsCount;
        public int ItemsCount
        {
            get => itemsCount;
            set => Set(ref itemsCount, value);
        }

        private bool counterVisibility;
        public bool CounterVisibility
        {
            get => counterVisibility;
            set => Set(ref counterVisibility, value);
        }

        /// <summary>
        /// Every assignment sits inside a catch-all. A failure, such as a null tagsModelRpc, is
        /// swallowed: values set before it stay, and the remaining properties keep their defaults.
        /// </summary>
        public ExternalNavigationTag(TagsModelRpc tagsModelRpc, List<string> vaultUUIds)
        {
            try
            {
                Tag = tagsModelRpc.Tag;
                TagIconColor = tagsModelRpc.TagIconColor;
                VaultUUIds = vaultUUIds;
                ItemsCount = tagsModelRpc.ItemsCount;
                CounterVisibility = tagsModelRpc.CounterVisibility;
                // Title copies Tag only here; later changes to Tag do not update Title.
                this.Title = this.Tag;
            }
            catch { }
        }
    }
}
