#pragma warning disable 1591

namespace Passwarden.App.Views {
    
    
    /// <summary>
    /// SettingsSecurityGrid
    /// </summary>
    public partial class SettingsSecurityGrid : System.Windows.Controls.Grid, System.Windows.Markup.IComponentConnector {
        
        
        #line 129 "..\..\..\Views\SettingsSecurityGrid.xaml"
        internal System.Windows.Controls.Image TitleIcon;
        
        #line default
        #line hidden
        
        
        #line 147 "..\..\..\Views\SettingsSecurityGrid.xaml"
        internal System.Windows.Controls.Slider AutomaticLogoutSlider;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\..\Views\SettingsSecurityGrid.xaml"
        internal System.Windows.Controls.TextBlock SliderTimeValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 176 "..\..\..\Views\SettingsSecurityGrid.xaml"
        internal System.Windows.Controls.StackPanel stackPanel;
        
        #line default
        #line hidden
        
        
        #line 177 "..\..\..\Views\SettingsSecurityGrid.xaml"
        internal System.Windows.Controls.StackPanel stackPanel2;
        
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
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/settingssecuritygrid.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Views\SettingsSecurityGrid.xaml"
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
            
            #line 3 "..\..\..\Views\SettingsSecurityGrid.xaml"
            ((Passwarden.App.Views.SettingsSecurityGrid)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Grid_Loaded);
            
            #line default
            #line hidden
            
            #line 3 "..\..\..\Views\SettingsSecurityGrid.xaml"
            ((Passwarden.App.Views.SettingsSecurityGrid)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.Grid_Unloaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.TitleIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 3:
            this.AutomaticLogoutSlider = ((System.Windows.Controls.Slider)(target));
            return;
            case 4:
            this.SliderTimeValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.stackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 6:
            this.stackPanel2 = ((System.Windows.Controls.StackPanel)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
