/*
 * Sends a templated SMS with Aliyun settings from the SMS configuration. Empty mobile numbers or
 * template codes are rejected before any configuration is read.
 */
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    public class SmsHelper
    {
        public static ValsaLia.Utils.TipsInfo SendSms(string mobiles, string templateCode, string paramJsonString)
        {
            var result = new TipsInfo();
            if (string.IsNullOrEmpty(mobiles))
            {
                // State 0 with a message reports failure to the caller without throwing.
                result.State = 0;
                result.Msg = "mobiles不能为空！";
                return result;
            }
            if (string.IsNullOrEmpty(templateCode))
            {
                result.State = 0;
                result.Msg = "templateCode不能为空！";
                return result;
            }
            var smsConfig = ConfigModelBase<SmsConfig>.Get();
            AliYunSmsSetting setting = new AliYunSmsSetting()
            {
                AccessKeyId = smsConfig.AccessKeyId,
                AccessKeySecret = smsConfig.AccessKeySecret,
                SignName = smsConfig.SignName
            };
            // The result built for validation is replaced by whatever the utility sender returns,
            // and paramJsonString is passed through as given.
            result = Utils.SmsHelper.Send(setting, mobiles, templateCode, paramJsonString);

            return result;
        }

    }
}
