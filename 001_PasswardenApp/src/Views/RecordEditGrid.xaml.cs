using System.Windows.Controls;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// A record's frame in edit mode: its field inputs and tags, with save and cancel.
    /// RecordGridGenerator fills ContentGrid with the field controls.
    /// </summary>
    public partial class RecordEditGrid : Grid
    {
        public RecordEditGrid(RecordGridViewModel dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
