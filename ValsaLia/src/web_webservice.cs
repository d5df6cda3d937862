namespace ValsaLia {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebserviceSoap", Namespace="http://tempuri.org/")]
    public class Webservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback Get_RunningOperationCompleted;
        
        public event Get_RunningCompletedEventHandler Get_RunningCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Get_Running", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Get_Running(string Url) {
            object[] results = this.Invoke("Get_Running", new object[] {
                        Url});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGet_Running(string Url, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Get_Running", new object[] {
                        Url}, callback, asyncState);
        }
        
        public string EndGet_Running(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void Get_RunningAsync(string Url) {
            this.Get_RunningAsync(Url, null);
        }
        
        public void Get_RunningAsync(string Url, object userState) {
            if ((this.Get_RunningOperationCompleted == null)) {
                this.Get_RunningOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGet_RunningOperationCompleted);
            }
            this.InvokeAsync("Get_Running", new object[] {
                        Url}, this.Get_RunningOperationCompleted, userState);
        }
        
        private void OnGet_RunningOperationCompleted(object arg) {
            if ((this.Get_RunningCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Get_RunningCompleted(this, new Get_RunningCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Get_RunningCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;

        internal Get_RunningCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
