namespace Passwarden.App.Views {
    using System;
    
    
    /// <summary>
    /// MoveToDialog
    /// </summary>
    public partial class MoveToDialog : Passwarden.App.Helpers.DialogBaseT<Passwarden.App.Models.Vault>, System.Windows.Markup.IComponentConnector {
        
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
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/movetodialog.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Passwarden.App\Views\MoveToDialog.xaml"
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
            if ((connectionId == 1)) {
                
                #line 9 "..\..\..\..\Passwarden.App\Views\MoveToDialog.xaml"
                ((System.Windows.Controls.ListView)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.ItemsList_PreviewMouseWheel);
                
                #line default
                #line hidden
                return;
            }
            this._contentLoaded = true;
        }
    }
}
