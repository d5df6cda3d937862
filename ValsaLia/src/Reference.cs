namespace ValsaLia {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void Get_RunningCompletedEventHandler(object sender, Get_RunningCompletedEventArgs e);
}
