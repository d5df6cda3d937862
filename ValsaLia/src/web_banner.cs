/*
 * Builds the banner HTML for a page from pa_webset and pa_partparameter, as either a full or a
 * small banner. Page_Load opens one connection and calls the loaders, which share the Banner
 * field: each later non-empty match overwrites it, so the most specific setting wins. A non-empty
 * result is wrapped in a div with class banner or smallbanner.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ValsaLia
{
	public class web_banner : System.Web.UI.UserControl
	{
		System.Data.OleDb.OleDbConnection conn;
		System.Data.OleDb.OleDbCommand StrExecuteSql;
		System.Data.OleDb.OleDbDataReader StrReader;
		protected string Banner;
		int IdSite;
		int IdLanmu;
		int IdSubLanmu;
		int SmallBannerX;
		int IsMemberX;
		int IsSearchX;
		public int SiteId
		{
			set
			{
				this.IdSite = value;
			}
		}
		public int LanmuId
		{
			set
			{
				this.IdLanmu = value;
			}
		}
		public int SubLanmuId
		{
			set
			{
				this.IdSubLanmu = value;
			}
		}
		public int SmallBanner
		{
			set
			{
				this.SmallBannerX = value;
			}
		}
		public int IsMember
		{
			set
			{
				this.IsMemberX = value;
			}
		}
		public int IsSearch
		{
			set
			{
				this.IsSearchX = value;
			}
		}
		protected void Page_Load(Object sender, System.EventArgs e)
		{
			Conn TheConn = new Conn();
			conn = TheConn.OleDbConn();
			this.conn.Open();
			this.Banner = "";
			string BannerClass;
			// With SmallBanner 0, the site-wide banner is loaded first as a default that a section
			// banner may replace. Any other value skips that default.
			if (this.SmallBannerX == 0)
			{
				this.LoadSiteBanner();
				this.LoadPartBanner(false);
				BannerClass = "banner";
			}
			else
			{
				this.LoadPartBanner(false);
				BannerClass = "smallbanner";
			}
			if (!string.IsNullOrEmpty(this.Banner))
			{
				this.Banner = "<div class=\"" + BannerClass + "\">" + this.Banner + "</div>";
			}
			this.conn.Close();
		}
		private void LoadSiteBanner()
		{
			string Sql = "select zdy_banner from pa_webset where site_id=" + this.IdSite;
			this.StrExecuteSql = new System.Data.OleDb.OleDbCommand(Sql, this.conn);
			this.StrReader = this.StrExecuteSql.ExecuteReader();
			if (this.StrReader.Read())
			{
				this.Banner = this.StrReader["zdy_banner"].ToString();
			}
			this.StrReader.Close();
		}
		/// <summary>
		/// The column is chosen by SmallBanner: 1 picks zdy_smallbanner, any other value picks
		/// zdy_banner. The row is chosen by section, then member area, then search page. With none
		/// of these, no query runs and Banner is left unchanged.
		/// </summary>
		private void LoadPartBanner(bool ParentLanmu)
		{
			string Sql = "";
			string Field;
			if (this.SmallBannerX == 1)
			{
				Field = "zdy_smallbanner";
			}
			else
			{
				Field = "zdy_banner";
			}
			if (ParentLanmu)
			{
				Sql = "select " + Field + " from pa_partparameter where site_id=" + this.IdSite + " and lanmu_id=" + this.IdLanmu + " and sublanmu_id=0";
			}
			else if (this.IdLanmu > 0)
			{
				if (this.IdSubLanmu == 0)
				{
					Sql = "select " + Field + "  from pa_partparameter where site_id=" + this.IdSite + " and lanmu_id=" + this.IdLanmu + " and sublanmu_id=0";
				}
				else
				{
					// The parent section's row is read first, so its banner stands when the
					// subsection's own value is empty. For example, with section 3 and subsection
					// 7, the banner of 3/7 replaces that of section 3 only if it is non-empty.
					this.LoadPartBanner(true);
					Sql = "select " + Field + "  from pa_partparameter where site_id=" + this.IdSite + " and lanmu_id=" + this.IdLanmu + " and sublanmu_id=" + this.IdSubLanmu;
				}
			}
			else if (this.IsMemberX == 1)
			{
				Sql = "select " + Field + "  from pa_partparameter where site_id=" + this.IdSite + " and ismember=1";
			}
			else if (this.IsSearchX == 1)
			{
				Sql = "select " + Field + "  from pa_partparameter where site_id=" + this.IdSite + " and issearch=1";
			}
			if (Sql != "")
			{
				this.StrExecuteSql = new System.Data.OleDb.OleDbCommand(Sql, this.conn);
				this.StrReader = this.StrExecuteSql.ExecuteReader();
				if (this.StrReader.Read())
				{
					// Empty values are skipped so they never blank out a banner found earlier.
					if (this.StrReader[Field].ToString() != "")
					{
						this.Banner = this.StrReader[Field].ToString();
					}
				}
				this.StrReader.Close();
			}
		}
		public web_banner()
		{
		}
	}
}
