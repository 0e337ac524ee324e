namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for AllVaultsPage.xaml: the records of every vault (AllVaultsViewModel), or of one tag (AllTagsViewModel).
    /// </summary>
    public partial class AllVaultsPage : CollectionPage
    {
        public AllVaultsPage()
        {
            InitializeComponent();
        }
    }
}
