using System.Windows.Controls;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// A record's frame in view mode: its problems, fields and tags, with the edit, sync, move and
    /// delete actions. RecordGridGenerator fills ContentGrid with the field controls.
    /// </summary>
    public partial class RecordViewGrid : Grid
    {
        public RecordViewGrid(RecordGridViewModel dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
