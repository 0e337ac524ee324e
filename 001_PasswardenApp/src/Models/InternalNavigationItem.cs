using System;
using System.Windows.Media;
using Passwarden.App.Helpers;
using RpcClient.Rpc.DataObjects;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models
{
    /// <summary>
    /// Entry of an inner list (settings, records, vaults, notifications): its text, icon and the
    /// content shown beside the list when it is selected.
    /// </summary>
    public class InternalNavigationItem : PropertyChangedBase
    {
        private string title;
        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }

        private string subtitle;
        public string Subtitle
        {
            get { return subtitle; }
            set { Set(ref subtitle, value); }
        }

        private ImageSource iconSource;
        public ImageSource IconSource
        {
            get { return iconSource; }
            set { Set(ref iconSource, value); }
        }

        private Brush background;
        public Brush Background
        {
            get { return background; }
            set { Set(ref background, value); }
        }

        protected object frameContent;
        public virtual object FrameContent
        {
            get { return frameContent; }
            set { Set(ref frameContent, value); }
        }
    }

    /// <summary>
    /// Common base of the vault and record entries: the UUID and revision they stand for, their
    /// dates, the grid their frame shows and the problem group the dashboard lists them under.
    /// </summary>
    public abstract class InternalNavigationVRItem : InternalNavigationItem
    {
        public abstract string UUID { get; }

        public abstract ulong RevisionID { get; }

        private DateTime createdDate;
        public DateTime CreatedDate
        {
            get { return createdDate; }
            set { Set(ref createdDate, value); }
        }

        private DateTime updatedDate;
        public DateTime UpdatedDate
        {
            get { return updatedDate; }
            set { Set(ref updatedDate, value); }
        }

        private GridType gridType;
        /// <summary>
        /// Which grid (view, edit or trash) the frame shows.
        /// </summary>
        public GridType GridType
        {
            get { return gridType; }
            protected set { Set(ref gridType, value); }
        }

        private string problemGroup;
        public string ProblemGroup
        {
            get { return problemGroup; }
            set { Set(ref problemGroup, value); }
        }

        /// <summary>
        /// The first character of the title, in upper case: the list groups its entries by it.
        /// </summary>
        public string CharGroup
        {
            get
            {
                return string.IsNullOrEmpty(Title) ? "" : Title.Substring(0, 1).ToUpper();
            }
        }

        public override void Clear()
        {
            FrameContent = null;
        }

        private bool frameOutdated;

        /// <summary>
        /// A lazy set only marks the grid to build; it is built when the frame is next read.
        /// </summary>
        public override object FrameContent
        {
            get
            {
                if (frameOutdated)
                {
                    UpdateForceFrameContent();
                }
                return frameContent;
            }
            set { base.FrameContent = value; }
        }

        public void SetLazyFrameContent(GridType gridType)
        {
            GridType = gridType;
            frameOutdated = true;
            RaisePropertyChanged(nameof(FrameContent));
        }

        public void SetForceFrameContent(GridType gridType)
        {
            GridType = gridType;
            UpdateForceFrameContent();
        }

        /// <summary>
        /// Builds the grid of the current GridType again from the entry as it is now.
        /// </summary>
        public void UpdateForceFrameContent()
        {
            frameOutdated = false;
            FrameContent = BuildFrame();
        }

        protected abstract object BuildFrame();
    }

    /// <summary>
    /// The manage-family entry of the settings list.
    /// </summary>
    public partial class InternalNavigationFamilyItem : InternalNavigationItem
    {
        private FamilyModel manageFamily;
        public FamilyModel ManageFamily
        {
            get { return manageFamily; }
            set { Set(ref manageFamily, value); }
        }
    }

    /// <summary>
    /// Entry of the notification list; its frame is built when it is first read.
    /// </summary>
    public abstract class InternalNavigationNotificationItem : InternalNavigationItem
    {
        private bool isRead;
        public bool IsRead
        {
            get { return isRead; }
            set { Set(ref isRead, value); }
        }

        private DateTime updatedDate;
        public DateTime UpdatedDate
        {
            get { return updatedDate; }
            set { Set(ref updatedDate, value); }
        }

        public override object FrameContent
        {
            get
            {
                if (frameContent == null)
                {
                    frameContent = BuildFrame();
                }
                return frameContent;
            }
            set { base.FrameContent = value; }
        }

        protected abstract object BuildFrame();
    }

    /// <summary>
    /// The sales-banner entry; Update fills it from the banner the server offers.
    /// </summary>
    public partial class InternalNavigationNotificationSBItem : InternalNavigationNotificationItem
    {
        private int bannerId;

        private Uri salesBannerUrl;
        public Uri SalesBannerUrl
        {
            get { return salesBannerUrl; }
            set { Set(ref salesBannerUrl, value); }
        }

        private SalesBannerState salesBannerState = SalesBannerState.NotLoaded;
        public SalesBannerState SalesBannerState
        {
            get { return salesBannerState; }
            set { Set(ref salesBannerState, value); }
        }

        public int GetNotificationId()
        {
            return bannerId;
        }

        /// <summary>
        /// A banner the server does not ask to display, or one without a valid link, leaves the
        /// entry with no offer.
        /// </summary>
        public void Update(IResponseGetSalesBanner banner)
        {
            bannerId = banner.BannerId;
            SalesBannerUrl = Uri.TryCreate(banner.BannerLink, UriKind.Absolute, out var url) ? url : null;
            SalesBannerState = banner.BannerShown && SalesBannerUrl != null ? SalesBannerState.Loaded : SalesBannerState.NoOffer;
        }
    }

    /// <summary>
    /// The family-invitation entry of the notification list.
    /// </summary>
    public partial class InternalNavigationNotificationFamilyItem : InternalNavigationNotificationItem
    {
    }
}
