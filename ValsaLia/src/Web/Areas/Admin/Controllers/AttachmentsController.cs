/*
 * Exposes the generic admin actions of DefaultBaseController for the pa_attachments table, with
 * views under the Tool path.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class AttachmentsController :DefaultBaseController
    {
        public AttachmentsController()
            : base("pa_attachments","Tool")
        { 
        }

        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            return null;
        }

        [HttpPost]
        public JsonResult Clear()
        {
            return null;
        }
    }
}
