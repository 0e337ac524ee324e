#pragma warning disable 1591

namespace Passwarden.App.Views {
    
    
    /// <summary>
    /// SettingsAccountGrid
    /// </summary>
    public partial class SettingsAccountGrid : System.Windows.Controls.Grid, System.Windows.Markup.IComponentConnector {
        
        
        #line 143 "..\..\..\Views\SettingsAccountGrid.xaml"
        internal System.Windows.Controls.Image TitleIcon;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/settingsaccountgrid.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Views\SettingsAccountGrid.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TitleIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 2:
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TextBlock_PreviewMouseDown);
            return;
            case 3:
            
            #line 176 "..\..\..\Views\SettingsAccountGrid.xaml"
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.StackPanel_PreviewMouseDown);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
