/*
 * Per-user quick menu (favorites) stored in pa_quick_menu and listed by xuhao in ascending order.
 * The overridden actions skip menu-item permission checks. ListData, the Edit post and Delete
 * confine the base operation to the current user's rows by setting SqlCondition "[uid]=@uid" and
 * adding the matching parameter before calling the base. The Add and Edit pages just forward to
 * the base, and the Edit post also turns off request validation so submitted markup is not
 * rejected.
 */
using ValsaLia.Common; 
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 快捷菜单控制器(控制器中不要出现不包含在groupControllerName列表中的字段名，否则会导致授权无效)
    /// </summary>
    public class QuickMenuController : DefaultBaseController
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public QuickMenuController() : base("pa_quick_menu", "Tool/")
        {
            // Set in the constructor so every list query of this controller sorts by xuhao.
            MvcContext.ListOrder = "xuhao asc";
        }

        /// <summary>
        /// 默认数据列表数据接口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public override JsonResult ListData()
        {
            //用于限制只能看到当前账户的搜藏夹菜单
            this.MvcContext.SqlCondition = "[uid]=@uid";
            // The parameter name must match @uid in the condition. Setting the condition without
            // it would leave the placeholder unbound.
            this.MvcContext.DbContext.AddDbParamter("uid", this.CurrentUser.Uid);
            return base.ListData();
        }

        /// <summary>
        /// 默认添加界面(该界面会自动附加扩展表自定义标签进行渲染)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public override System.Web.Mvc.ActionResult Add()
        {
            return base.Add();
        }

        /// <summary>
        /// 默认修改界面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public override ActionResult Edit()
        {
            return base.Edit();
        }

        /// <summary>
        /// 默认修改方法
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        [NotCheckMenuItemPermissions]
        [ValidateInput(false)]
        public override JsonResult Edit(FormCollection form)
        {
            //用于限制只能修改当前账户的搜藏夹菜单
            this.MvcContext.SqlCondition = "[uid]=@uid";
            // Without this condition, a posted id could update another user's menu entry. The
            // current uid is bound as in ListData.
            this.MvcContext.DbContext.AddDbParamter("uid", this.CurrentUser.Uid);
            return base.Edit(form);
        }

        /// <summary>
        /// 默认删除方法
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost]
        [NotCheckMenuItemPermissions]
        public override JsonResult Delete(FormCollection form)
        {
            //用于限制只能看到当前账户的搜藏夹菜单
            this.MvcContext.SqlCondition = "[uid]=@uid";
            // Scopes the base delete to rows whose uid is the current user's.
            this.MvcContext.DbContext.AddDbParamter("uid", this.CurrentUser.Uid);
            return base.Delete(form);
        }
    }
}
