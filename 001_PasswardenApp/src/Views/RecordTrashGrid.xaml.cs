using System.Windows.Controls;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// A record's frame in trash mode: its fields and tags, with restore and permanent delete.
    /// RecordGridGenerator fills ContentGrid with the field controls.
    /// </summary>
    public partial class RecordTrashGrid : Grid
    {
        public RecordTrashGrid(RecordGridViewModel dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
