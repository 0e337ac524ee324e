namespace Passwarden.App.Views {
    using System;
    
    
    /// <summary>
    /// MasterPassCreationPage
    /// </summary>
    public partial class MasterPassCreationPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 42 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
        internal System.Windows.Controls.Image ClientLogo;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
        internal System.Windows.Controls.PasswordBox PasswordBox;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
        internal System.Windows.Controls.PasswordBox PasswordBoxConfirm;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
        internal Passwarden.App.Controls.MultipleValidationControl PasswordValidationInput;
        
        #line default
        #line hidden
        
        
        #line 63 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
        internal System.Windows.Controls.Button NextButton;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
        internal System.Windows.Controls.TextBlock ChangeAccountTextBlock;
        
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
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/masterpasscreationpage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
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
            
            #line 35 "..\..\..\..\Passwarden.App\Views\MasterPassCreationPage.xaml"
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
            this.PasswordBoxConfirm = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 5:
            this.PasswordValidationInput = ((Passwarden.App.Controls.MultipleValidationControl)(target));
            return;
            case 6:
            this.NextButton = ((System.Windows.Controls.Button)(target));
            return;
            case 7:
            this.ChangeAccountTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
