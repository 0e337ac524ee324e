namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for TrashPage.xaml: the records in the trash (TrashViewModel).
    /// </summary>
    public partial class TrashPage : CollectionPage
    {
        public TrashPage()
        {
            InitializeComponent();
        }
    }
}
