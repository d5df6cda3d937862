/*
 * Sends a six-digit code by SMS and later checks it, in the same way as the email flow. Send
 * rejects malformed numbers and a missing template setting, sends the code through the configured
 * template and, only after a successful send, stores the mobile and code in the shared base store.
 * Validate screens its input, then defers to the base check with its own failure message.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using SmsHelper = ValsaLia.Common.SmsHelper;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 短信验证码
    /// </summary>
    public class SmsCodeBLL : SendCodeBaseBLL
    {

        public int Uid { get; set; }

        /// <summary>
        /// The send type passed here is the one stamped on stored codes and compared in Validate.
        /// </summary>
        public SmsCodeBLL() : base(SendCodeTypeEnum.email)
        {

        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <returns></returns>
        public TipsInfo Send(string mobile)
        {

            TipsInfo tips = new TipsInfo { State = 1, Msg = "短信验证码发送成功!" };
            if (!StringHelper.IsMobile(mobile))
            {
                tips.State = 0;
                tips.Msg = "手机号码填写错误!";
                return tips;
            }

            string validateCodeTemplate = ConfigModelBase<SmsConfig>.Get().ValidateCodeTemplate;
            // An empty template setting counts as the feature being off, and no code is created or
            // stored.
            if (string.IsNullOrEmpty(validateCodeTemplate))
            {
                tips.State = 0;
                tips.Msg = "短信验证码功能未启用!";
                return tips;
            }

            string code = CreateCode();
            // The template parameters are a JSON object with one code field, e.g.
            // {"code":"482913"}.
            tips = SmsHelper.SendSms(mobile, validateCodeTemplate, "{\"code\":\"" + code + "\"}");


            if (tips.State == 1)
            {
                this.Add(mobile, code);
            }
            return tips;
        }


        /// <summary>
        /// 验证
        /// </summary>
        /// <returns></returns>
        public override TipsInfo Validate(string mobileAccount, string smsCode)
        {
            TipsInfo tips = new TipsInfo { State = 1, Msg = "验证成功" };
            if (!StringHelper.IsMobile(mobileAccount))
            {
                tips.State = 0;
                tips.Msg = "手机格式填写错误！";
                return tips;
            }
            if (smsCode == null)
            {
                tips.State = 0;
                tips.Msg = "无效的短信验证码!";
                return tips;
            }
            // A null code is rejected above, so the base check sees only non-null codes.
            tips = base.Validate(mobileAccount, smsCode);
            if (tips.State == 0)
            {
                tips.Msg = "对不起，短信验证码输入错误！";
                return tips;
            }
            return tips;
        }

    }
}
