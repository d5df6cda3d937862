/*
 * Answers ajax duplicate-value checks for forms. Each action reads id from the query string and
 * the candidate value from the posted _validateValue. It builds an MvcControllerContext naming the
 * table and a database context, then returns the TipsInfo from CheckExistsBLL.CheckExists as JSON.
 * CheckCustomField takes the table, label and column from the field record found by FieldId; the
 * other actions check fixed columns of pa_member.
 */
using System;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.BLL;
using System.Web.Mvc;


namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 检查输入值是否已存在
    /// </summary>
    public class CheckRepeateController : Controller
    {

        /// <summary>
        /// 验证自定义输入是否存在
        /// </summary>
        /// <param name="form">表单参数</param>
        /// <returns>json</returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult CheckCustomField(FormCollection form)
        {
            TipsInfo tips = new TipsInfo();
            // id is read from the query string, not the form, and is handed unchanged to
            // CheckExists.
            int id = StringHelper.Format<int>(Request.QueryString["id"]);
            int fieldId = StringHelper.Format<int>(Request.QueryString["FieldId"]);
            string _validateValue = StringHelper.Format<string>(form["_validateValue"]);
            var fielBll = new FieldBLL();
            dynamic fieldInfo = fielBll.GetData(fieldId);
            // An unknown FieldId ends here with State 0; without this check, reading TableName
            // from the null dynamic result would throw at run time.
            if (fieldInfo == null)
            {
                tips.State = 0;
                tips.Msg = "无效的fieldId参数";
                return Json(tips);
            }
            CheckExistsBLL bll = new CheckExistsBLL();
            // The context names the table to search and supplies the database context that
            // CheckExists will query.
            MvcControllerContext context = new MvcControllerContext()
            {
                Table = fieldInfo.TableName,
                DbContext = DbHelper.DbContext(),
            };
            // The posted text is converted toward the field's declared value type, as mapped by
            // TransformValueType, before the lookup.
            var defaultValue = StringHelper.Format(_validateValue, (Type)StringHelper.TransformValueType(fieldInfo.ValueType));
            // Remark fills the slot where the fixed actions pass a label such as 手机, and Name
            // fills the slot where they pass a column such as mobile.
            tips = bll.CheckExists(context, id, fieldInfo.Remark, fieldInfo.Name, StringHelper.Format(defaultValue, ""));
            return Json(tips);
        }

        /// <summary>
        /// 验证手机是否存在
        /// </summary>
        /// <param name="form">表单参数</param>
        /// <returns>json</returns>
        [HttpPost]
        public JsonResult CheckRegMobile(FormCollection form)
        {
            TipsInfo tips = new TipsInfo();
            int id = StringHelper.Format<int>(Request.QueryString["id"]);
            string _validateValue = StringHelper.Format<string>(form["_validateValue"]);
            // Only null is rejected, since Trim further down needs a non-null string.
            if (_validateValue == null)
            {
                tips.State = 0;
                tips.Msg = "无效的_validateName参数";
                return Json(tips);
            }
            CheckExistsBLL bll = new CheckExistsBLL();
            MvcControllerContext context = new MvcControllerContext()
            {
                Table = "pa_member",
                DbContext = DbHelper.DbContext(),
            };
            // Surrounding spaces are trimmed, so " 138 " is searched as "138" in the mobile column
            // of pa_member.
            tips = bll.CheckExists(context, id, "手机", "mobile", _validateValue.Trim());
            return Json(tips);
        }

        /// <summary>
        /// 验证邮箱是否存在
        /// </summary>
        /// <param name="form">表单参数</param>
        /// <returns>json</returns>
        [HttpPost]
        public JsonResult CheckRegEmail(FormCollection form)
        {
            TipsInfo tips = new TipsInfo();
            int id = StringHelper.Format<int>(Request.QueryString["id"]);
            string _validateValue = StringHelper.Format<string>(form["_validateValue"]);
            if (_validateValue == null)
            {
                tips.State = 0;
                tips.Msg = "无效的_validateName参数";
                return Json(tips);
            }
            var bll = new CheckExistsBLL();
            MvcControllerContext context = new MvcControllerContext()
            {
                Table = "pa_member",
                DbContext = DbHelper.DbContext(),
            };
            // Same flow as the mobile check, but against the email column.
            tips = bll.CheckExists(context, id, "邮箱", "email", _validateValue.Trim());
            return Json(tips);
        }

        /// <summary>
        /// 验证用户名是否存在
        /// </summary>
        /// <param name="form">表单参数</param>
        /// <returns>json</returns>
        [HttpPost]
        public JsonResult CheckUserName(FormCollection form)
        {
            TipsInfo tips = new TipsInfo();
            int id = StringHelper.Format<int>(Request.QueryString["id"]);
            string _validateValue = StringHelper.Format<string>(form["_validateValue"]);
            if (_validateValue == null)
            {
                tips.State = 0;
                tips.Msg = "无效的_validateName参数";
                return Json(tips);
            }
            var bll = new CheckExistsBLL();
            MvcControllerContext context = new MvcControllerContext()
            {
                Table = "pa_member",
                DbContext = DbHelper.DbContext(),
            };
            // Same flow again, against the username column of pa_member.
            tips = bll.CheckExists(context, id, "用户名", "username", _validateValue.Trim());
            return Json(tips);
        }
    }
}
