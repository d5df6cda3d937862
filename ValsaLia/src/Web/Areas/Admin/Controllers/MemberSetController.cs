/*
 * Serves the admin pages for member settings. Index parses four stored configs (login,
 * registration, password recovery and member center) into ViewBag. Update saves all four posted
 * objects after first patching two XML config files by plain text replacement.
 */
using System;
using System.Data.SqlClient;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class MemberSetController : BaseController
    {
        public MemberSetController()
            : base("User")
        {
        }
		[HttpGet]
		public virtual ActionResult Index() {
			ViewBag.LoginConfig = JsonHelper.JsonParse<MemberLoginConfig>(ConfigModelBase<MemberLoginConfig>.Get());
			ViewBag.RegConfig = JsonHelper.JsonParse<MemberRegConfig>(ConfigModelBase<MemberRegConfig>.Get());
			ViewBag.FindPassConfig = JsonHelper.JsonParse<MemberFindPasswordConfig>(ConfigModelBase<MemberFindPasswordConfig>.Get());
			ViewBag.MemberCenterConfig = JsonHelper.JsonParse<MemberCenterConfig>(ConfigModelBase<MemberCenterConfig>.Get());
			return View();
		}

		[HttpPost]
		[ValidateInput(false)]
		public JsonResult Update(MemberLoginConfig loginConfig, MemberRegConfig regConfig, MemberFindPasswordConfig findPassConfig, MemberCenterConfig memberCenterConfig) {
			TipsInfo result = new TipsInfo();
			// A LoginType that was not posted binds as null, so "0" is stored instead.
			if (loginConfig.LoginType == null) {
				loginConfig.LoginType = "0";//列表页关闭了开关，失去文本框值
			}
			// Runs before the four UpdateFile calls, so the text patches are written to disk
			// first.
			updateMemberRegNode();
			ConfigModelBase<MemberLoginConfig>.UpdateFile(loginConfig);
			ConfigModelBase<MemberRegConfig>.UpdateFile(regConfig);
			ConfigModelBase<MemberFindPasswordConfig>.UpdateFile(findPassConfig);
			ConfigModelBase<MemberCenterConfig>.UpdateFile(memberCenterConfig);
			return Json(result);
		}

		/// <summary>
		/// Works on raw text, not parsed XML. A node is added only when its closing tag is absent,
		/// and each file is written back even if unchanged.
		/// </summary>
		void updateMemberRegNode() {
			string file = "/config/MemberReg.config";
			string xml = IOHelper.ReadFile(file, "UTF-8");
			//是否已存在regSuccessLogin节点
			if (xml.IndexOf("</regSuccessLogin>") < 0) {
				xml = xml.Replace("</sendSms>", "</sendSms>\r\n<regSuccessLogin>0</regSuccessLogin>");
			}
			if (xml.IndexOf("</oAuth2AutoReg>") < 0) {
				xml = xml.Replace("</defaultState>", "</defaultState>\r\n<oAuth2AutoReg>0</oAuth2AutoReg>");
			}
			IOHelper.UpdateFile(file, xml);
			file = "/config/MemberCenter.config";
			xml = IOHelper.ReadFile(file, "UTF-8");
			if (xml.IndexOf("</memberNoticeColumnId>") < 0) {
				// "noticeColumnId>" matches both tags, so <noticeColumnId>5</noticeColumnId>
				// becomes <memberNoticeColumnId>5</memberNoticeColumnId>, and an
				// adminNoticeColumnId of 0 is then added after it.
				xml = xml.Replace("noticeColumnId>", "memberNoticeColumnId>");
				xml = xml.Replace("</memberNoticeColumnId>", "</memberNoticeColumnId>\r\n<adminNoticeColumnId>0</adminNoticeColumnId>");
			}
			IOHelper.UpdateFile(file, xml);
		}

		/// <summary>
		/// 注册协议
		/// </summary>
		[HttpGet]
		public ActionResult RegAgreement() {
			string content = XmlHelper.NodeValue("/configuration/content", "/Config/MemberRegAgreement.config");
			// The cast selects the View(object model) overload, because a plain string would be
			// taken as a view name.
			return View((object)content);
		}
		[HttpPost]
		public ActionResult RegAgreement(FormCollection form) {
			TipsInfo result = new TipsInfo();
		 
			XmlHelper.UpdateNodeValue("configuration", form, "/Config/MemberRegAgreement.config");
			return Json(result);
		}
	}
}
