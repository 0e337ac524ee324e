namespace Passwarden.App.Views {
    using System;
    
    
    /// <summary>
    /// NotificationsPage
    /// </summary>
    public partial class NotificationsPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 37 "..\..\..\..\Passwarden.App\Views\NotificationsPage.xaml"
        internal Passwarden.App.Controls.InternalNavigationNotificationsView InternalCollection;
        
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
            System.Uri resourceLocater = new System.Uri("/Passwarden.App;component/views/notificationspage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Passwarden.App\Views\NotificationsPage.xaml"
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
            
            #line 30 "..\..\..\..\Passwarden.App\Views\NotificationsPage.xaml"
            ((NotificationsPage)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.UserControl_Unloaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.InternalCollection = ((Passwarden.App.Controls.InternalNavigationNotificationsView)(target));
            
            #line 37 "..\..\..\..\Passwarden.App\Views\NotificationsPage.xaml"
            this.InternalCollection.InternalLoaded += new System.Action(this.InternalNavigationNotificationsView_InternalLoaded);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
