/*
 * Backs a placeholder shown when a list has no items, which either lets the user add a record
 * through a popup list of record kinds or only shows a message. The callback constructor turns
 * adding on and shows the localized "NO_ITEMS" text, while the string constructor turns adding off
 * and shows the given text. OpenItemListCommand opens the popup, and AddNewItemCommand closes it
 * and hands the chosen kind to the callback. Each property setter goes through Set so bindings are
 * notified.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using System;
using System.Threading.Tasks;

namespace Passwarden.App.ViewModels
{
    public class ItemsSourceEmptyGridViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Left null by the description constructor, so AddNewItemCommand then only closes the
        /// popup.
        /// </summary>
        public Func<RecordInnerType, Task> AddNewCallback;

        private bool isListPopupOpen;
        public bool IsListPopupOpen
        {
            get
            {
                return isListPopupOpen;
            }
            set
            {
                Set(ref isListPopupOpen, value);
            }
        }

        private bool isAddVisible;
        public bool IsAddVisible
        {
            get
            {
                return isAddVisible;
            }
            set
            {
                Set(ref isAddVisible, value);
            }
        }
        private string description;
        public string Description
        {
            get => description;
            set
            {
                Set(ref description, value);
            }
        }

        #endregion

        #region CTor

        public ItemsSourceEmptyGridViewModel(Func<RecordInnerType, Task> addNewCallback)
        {
            this.AddNewCallback = addNewCallback;
            IsAddVisible = true;
            this.Description = "NO_ITEMS".GetLocalizedString();
        }
        public ItemsSourceEmptyGridViewModel(string description)
        {
            IsAddVisible = false;
            this.Description = description;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new command, and the record kind passed in is ignored.
        /// </summary>
        public RelayCommand<RecordInnerType> OpenItemListCommand
        {
            get
            {
                return new RelayCommand<RecordInnerType>(recordInnerType =>
                {
                    IsListPopupOpen = true;
                });
            }
        }

        public RelayCommand<RecordInnerType> AddNewItemCommand
        {
            get
            {
                return new RelayCommand<RecordInnerType>(recordInnerType =>
                {
                    IsListPopupOpen = false;
                    // The returned Task is not awaited, so the command finishes as soon as the
                    // callback starts.
                    AddNewCallback?.Invoke(recordInnerType);
                });
            }
        }

        #endregion
    }
}
