/*
 * Edits a template file named by the template query value. The first request loads it as UTF-8
 * into the Content text box, and the update handler writes the box back over the same file. Both
 * paths go through TemplateFile, which ends the request for any path that resolves outside
 * /e/templates/.
 */
using System;
using System.Data.OleDb;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Data.SqlClient;
using System.IO.IsolatedStorage;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;



namespace ValsaLia
{
public class template_edit : System.Web.UI.Page
{
　
protected System.Web.UI.WebControls.TextBox Content;
　　protected void Page_Load(Object src, EventArgs e)
　　{
	　　　　　　Master_Valicate master_check=new Master_Valicate();
	　　　　　　master_check.Master_Check();
	　　　　　　if (!Page.IsPostBack)
	　　　　　　{



	// Only an empty value skips loading; an absent key yields null, which passes this check.
	　　if (Request.QueryString["template"]!="")
	　　{
	　　　　　　LoadConfig();
	　　}
	　　}
	}

　　//模板文件须在模板目录（/e/templates/）下，否则结束请求
　　private string TemplateFile()
　　{
	// Trimming and re-adding the separator leaves exactly one, so a sibling folder whose name
	// merely begins like the root cannot pass the prefix test; GetFullPath resolves .. segments
	// before the comparison.
	　　　　 string root = Path.GetFullPath(Server.MapPath("/e/templates/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
	　　　　 string filename = Path.GetFullPath(Server.MapPath(Request.QueryString["template"]));
	　　　　 if (!filename.StartsWith(root, StringComparison.OrdinalIgnoreCase))
	　　　　 {
	// Response.End stops the request here, so no outside path is returned.
	　　　　　　 Response.End();
	　　　　 }
	　　　　 return filename;
	}

　　private void LoadConfig()
　　{
	　　　　 　　　　　string filename = TemplateFile();
	　　　　 　　　　　Encoding code = Encoding.GetEncoding("UTF-8");
	　　　　 　　　　　FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
	　　　　 　　　　　StreamReader sr = new StreamReader(fs, code);
	　　　　 Content.Text = sr.ReadToEnd();
	　　　　 　　　　　sr.Close();
	　　　　 　　　　　fs.Close();
	}
　　protected void ValsaLia_Data_Update(Object src, EventArgs e)
　　{
	　　　　if (Request.QueryString["template"] != "")
	　　　　{
	　　　　　　　　　
	　　　　　　string filename = TemplateFile();
	　　　　　　　　　Encoding code = Encoding.GetEncoding("UTF-8");
	// FileMode.Create truncates an existing file, so the text box fully replaces its content.
	　　　　　　　　　FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
	　　　　　　　　　StreamWriter sw = new StreamWriter(fs, code);
	　　　　　　　　　sw.Write(Content.Text);
	　　　　　　　　　sw.Flush();
	　　　　　　　　　sw.Close();
	　　　　　　　　　fs.Close();
	// The script calls postover on the parent window to report success.
	　　　　　　　　　Response.Write("<script language=javascript>parent.postover('提交成功!');</script>");
	　　　　　　　　　Response.End();
	　　　　}
	}
}
}
