namespace Passwarden.App.Views {
    using System;
    
    
    /// <summary>
    /// MasterPassEnterPage
    /// </summary>
    public partial class MasterPassEnterPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 44 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.Image ClientLogo;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.PasswordBox PasswordBox;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.TextBox PasswordUnmask;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.Button revealButton;
        
        #line default
        #line hidden
        
        
        #line 95 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.Button hideButton;
        
        #line default
        #line hidden
        
        
        #line 105 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.Button NextButton;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
        internal System.Windows.Controls.TextBlock ToRecoveryTextBlock;
        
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
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/masterpassenterpage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 40 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
            ((System.Windows.Controls.Grid)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Grid_PreviewKeyDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.ClientLogo = ((System.Windows.Controls.Image)(target));
            return;
            case 3:
            this.PasswordBox = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 4:
            this.PasswordUnmask = ((System.Windows.Controls.TextBox)(target));
            
            #line 77 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
            this.PasswordUnmask.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.PasswordUnmask_Changed);
            
            #line default
            #line hidden
            return;
            case 5:
            this.revealButton = ((System.Windows.Controls.Button)(target));
            
            #line 89 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
            this.revealButton.Click += new System.Windows.RoutedEventHandler(this.RevealPassword_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.hideButton = ((System.Windows.Controls.Button)(target));
            
            #line 98 "..\..\..\..\Passwarden.App\Views\MasterPassEnterPage.xaml"
            this.hideButton.Click += new System.Windows.RoutedEventHandler(this.HidePassword_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.NextButton = ((System.Windows.Controls.Button)(target));
            return;
            case 8:
            this.ToRecoveryTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
