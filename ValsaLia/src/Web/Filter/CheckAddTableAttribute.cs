/*
 * Stops a POST to an add or copy action when a table with the submitted name already exists, and
 * answers with a JSON error instead. OnActionExecuting filters on the HTTP method and the action
 * name, checks the form field name against the database, and calls Error to set the result.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 验证是否可以添加指定的表
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class CheckAddTableAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 验证是否可以添加指定的表
        /// </summary>        
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            bool post = filterContext.HttpContext.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase);
            if (!post)
            {
                return;
            }
            string actionName = filterContext.ActionDescriptor.ActionName;
            // Action names are matched case-insensitively, so Add and COPY are checked too, and
            // every other action passes through.
            if (!actionName.Equals("add", StringComparison.OrdinalIgnoreCase) && !actionName.Equals("copy", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            #region 判断指定数据是否已添加
            string name = filterContext.HttpContext.Request.Form["name"];
            DataBaseContext db = DbHelper.DbContext();
            if (DbBasicMethod.TableIsExists(db, name))
            {
                // Setting Result makes MVC skip the action and send this JSON instead.
                Error(filterContext, "添加失败，表(" + name + ")已经存在!");
                return;
            }
            #endregion
        }

        /// <summary>
        /// 输出错误信息
        /// </summary>
        /// <param name="filterContext"></param>
        private void Error(ActionExecutingContext filterContext, string msg = "添加失败")
        {
            // result 0 goes back with the message, and msg is 添加失败 when no message is given.
            filterContext.Result = new JsonResult()
            {
                ContentType = "application/json",
                Data = new { result = 0, msg = msg }
            };
        }
    }
}
