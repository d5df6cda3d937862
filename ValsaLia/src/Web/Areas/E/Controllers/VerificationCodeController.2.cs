/*
 * Draws and checks image verification codes. Index renders a random four-character code into a
 * JPEG whose size comes from the query string within fixed bounds. It stores the generated string
 * through VerificationCodeBLL.Add so that a later Validate call can compare the user's input
 * against it.
 */
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 图形验证码相关操作类
    /// </summary>
    public class VerificationCodeController : Controller
    {
        /// <summary>
        /// 产生验证码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index()
        {
            int codeNum = 4;
            // Width is held between 1 and 120: a value of zero or less becomes 100, so 500 gives
            // 120 and -5 gives 100.
            int width = Request.QueryString["width"].Format<int>();
            if (width <= 0)
            {
                width = 100;
            }
            if (width > 120)
            {
                width = 120;
            }
            // Height follows the same rule: zero or less becomes 30, and anything above 40 becomes
            // 40.
            int height = Request.QueryString["height"].Format<int>();
            if (height <= 0)
            {
                height = 30;
            }
            if (height > 40)
            {
                height = 40;
            }
            // Font size has only a lower bound, where zero or less becomes 20; there is no upper
            // limit.
            int fontSize = Request.QueryString["fontSize"].Format<int>();
            if(fontSize <=0)
            {
                fontSize = 20;
            }
            string randomString = string.Empty;
            byte[] imgByte = ImageHelper.VerificationCode(codeNum, width, height, fontSize, out randomString);
            VerificationCodeBLL verificationCodeBLL = new VerificationCodeBLL();
            // The code is stored before the image is returned, so the shown image can be validated
            // later.
            verificationCodeBLL.Add(randomString);
            return File(imgByte, "image/jpeg");
        }
        /// <summary>
        /// 验证验证码是否输入正确
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Validate(string verificationCode)
        {
            VerificationCodeBLL verificationCodeBLL = new VerificationCodeBLL();
            // The input is trimmed before the comparison. On failure, the message from the
            // business layer is replaced by a fixed error text.
            TipsInfo tipsInfo = verificationCodeBLL.Validate(verificationCode.Trim());
            if (tipsInfo.State == 0)
            {
                tipsInfo.Msg = "对不起，验证码输入错误!";
            }
            return Json(tipsInfo);
        }
    }
}
