/*
 * Produces verification-code images and checks typed codes. Index clamps the requested size, asks
 * ImageHelper for JPEG bytes and the code text, then stores the code through VerificationCodeBLL.
 * Validate compares the trimmed input through the same class.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Mvc;


namespace ValsaLia.Web.Areas.E.Controllers
{
    public class VerificationCodeController : Controller
    {
        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Index()
        {
            int codeNumber = 4;
            //验证码图片宽度
            int codeW = StringHelper.Format<int>(Request.QueryString["width"]);
            // A missing or non-positive width becomes 100, and a width over 120 is capped. For
            // example, 150 becomes 120, while 80 is kept.
            if (codeW <= 0)
            {
                codeW = 100;
            }
            if (codeW > 120)
            {
                codeW = 120;
            }
            //验证码图片高度
            int codeH = StringHelper.Format<int>(Request.QueryString["height"]);
            // Height follows the same pattern: a non-positive value becomes 30, and the maximum is
            // 40.
            if (codeH <= 0)
            {
                codeH = 30;
            }

            if (codeH > 40)
            {
                codeH = 40;
            }

            //验证码字体大小
            int fontSize = StringHelper.Format<int>(Request.QueryString["fontSize"]);
            // Font size gets a default of 20 but has no upper limit.
            if (fontSize <= 0)
            {
                fontSize = 20;
            }

            string code = String.Empty;
            //生成验证码
            byte[] bytes = ImageHelper.VerificationCode(codeNumber, codeW, codeH, fontSize, out code);

            VerificationCodeBLL vredificationBLL = new VerificationCodeBLL();
            // The code is stored before the image is returned, because both Validate and a
            // successful info submission rely on it.
            vredificationBLL.Add(code);

            return File(bytes, "image/jpeg");
        }


        [HttpPost]
        public JsonResult Validate(string verificationCode)
        {
            VerificationCodeBLL vredificationBLL = new VerificationCodeBLL();
            TipsInfo tip=vredificationBLL.Validate(verificationCode.Trim());
            // State 0 marks a mismatch, and its message is replaced with the user-facing error
            // text.
            if (tip.State == 0)
            {
                tip.Msg = "对不起，验证码输入错误!";
            }
            return Json(tip);
        }
    }
}
