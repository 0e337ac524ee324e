namespace Passwarden.App.Views {
    using System;
    
    
    /// <summary>
    /// ImportMasterDialog
    /// </summary>
    public partial class ImportMasterDialog : Passwarden.App.Helpers.DialogBase, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Frame Name Field
        /// </summary>
        internal MahApps.Metro.Controls.TransitioningContentControl Frame;
        
        /// <summary>
        /// BrowserOption Name Field
        /// </summary>
        internal System.Windows.Controls.RadioButton BrowserOption;
        
        /// <summary>
        /// BrowserTitle Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock BrowserTitle;
        
        /// <summary>
        /// FirefoxOption Name Field
        /// </summary>
        internal System.Windows.Controls.RadioButton FirefoxOption;
        
        /// <summary>
        /// FirefoxTitle Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock FirefoxTitle;
        
        /// <summary>
        /// SafariOption Name Field
        /// </summary>
        internal System.Windows.Controls.RadioButton SafariOption;
        
        /// <summary>
        /// SafariTitle Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock SafariTitle;
        
        /// <summary>
        /// LastpassOption Name Field
        /// </summary>
        internal System.Windows.Controls.RadioButton LastpassOption;
        
        /// <summary>
        /// LastpassTitle Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock LastpassTitle;
        
        /// <summary>
        /// OnePasswordOption Name Field
        /// </summary>
        internal System.Windows.Controls.RadioButton OnePasswordOption;
        
        /// <summary>
        /// PasswordTitle Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock PasswordTitle;
        
        /// <summary>
        /// DashlaneOption Name Field
        /// </summary>
        internal System.Windows.Controls.RadioButton DashlaneOption;
        
        /// <summary>
        /// DashlaneTitle Name Field
        /// </summary>
        internal System.Windows.Controls.TextBlock DashlaneTitle;
        
        /// <summary>
        /// ImportBtn Name Field
        /// </summary>
        internal System.Windows.Controls.Button ImportBtn;
        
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
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/importmasterdialog.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Passwarden.App\Views\ImportMasterDialog.xaml"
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
            this.Frame = ((MahApps.Metro.Controls.TransitioningContentControl)(target));
            return;
            case 2:
            this.BrowserOption = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 3:
            this.BrowserTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.FirefoxOption = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 5:
            this.FirefoxTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.SafariOption = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 7:
            this.SafariTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.LastpassOption = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 9:
            this.LastpassTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.OnePasswordOption = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 11:
            this.PasswordTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 12:
            this.DashlaneOption = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 13:
            this.DashlaneTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 14:
            this.ImportBtn = ((System.Windows.Controls.Button)(target));
            
            #line 48 "..\..\..\..\Passwarden.App\Views\ImportMasterDialog.xaml"
            this.ImportBtn.Click += new System.Windows.RoutedEventHandler(this.ImportBtn_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
