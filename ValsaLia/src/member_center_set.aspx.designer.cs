namespace ValsaLia {
    
    
    /// <summary>
    /// member_center_set 的设计器类。
    /// </summary>
    /// <remarks>
    /// 自动生成的字段。
    /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    /// </remarks>
    public partial class member_center_set {
        
        /// <summary>
        /// P_zdyform 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.Repeater P_zdyform;
    }
}
