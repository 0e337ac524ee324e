namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for SimpleCategoryPage.xaml: the records of one category (its SimpleCategoryViewModel is set by SimpleCategoryService).
    /// </summary>
    public partial class SimpleCategoryPage : CollectionPage
    {
        public SimpleCategoryPage()
        {
            InitializeComponent();
        }
    }
}
