using System;
using System.Web.UI;

namespace ValsaLia
{
    // Code-behind of ~/e/search/uc_search.ascx, missing from the sources: only the members sublanmu_zdymodel sets.
    public class uc_search : System.Web.UI.UserControl
    {
        public int SiteId { get; set; }
        public string UrlPrefix { get; set; }
        public int IsStatic { get; set; }
        public int SortId { get; set; }
        public string OrderStr { get; set; }
        public int PageSize { get; set; }
        public string SublanmuName { get; set; }
    }
}
