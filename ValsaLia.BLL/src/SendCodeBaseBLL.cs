/*
 * Keeps issued verification codes in one static list shared by every instance and subclass, and
 * creates, stores, checks and expires them. Subclasses call CreateCode, send the result
 * themselves, then call Add; Validate later matches account, code, send type and age against the
 * list. Every access to the list locks on the list itself. Add removes the account's previous
 * codes and purges expired ones before storing the new entry.
 */
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 验证码
    /// </summary>
    public class SendCodeBaseBLL
    {

        /// <summary>
        /// Stamped onto each stored code and required to match in Validate, so a code stored under
        /// one type does not satisfy a check under another.
        /// </summary>
        private SendCodeTypeEnum _SendCodeTypeEnum;

        /// <summary>
        /// Only checked for emptiness in Add; stored entries do not record it.
        /// </summary>
        private string _SessionId;


        /// <summary>
        /// 发送验证码静态列表
        /// </summary>
        private static List<SendCodeDescriptor> _SendCodeList;
        static SendCodeBaseBLL()
        {
            _SendCodeList = new List<SendCodeDescriptor>();
        }

        /// <summary>
        /// 短信验证码有效期(分钟)
        /// </summary>
        private int _TimeOut = 5;


        public SendCodeBaseBLL(SendCodeTypeEnum sendCodeTypeEnum, int? timeOut = null)
        {
            this._SendCodeTypeEnum = sendCodeTypeEnum;
            this._SessionId = StringHelper.SessionId();
            if (timeOut != null)
            {
                this._TimeOut = timeOut.Value;
            }
        }

        public SendCodeBaseBLL(string clientId, SendCodeTypeEnum sendCodeTypeEnum, int? timeOut = null)
        {
            this._SendCodeTypeEnum = sendCodeTypeEnum;
            this._SessionId = clientId;
            if (timeOut != null)
            {
                this._TimeOut = timeOut.Value;
            }
        }


        /// <summary>
        /// 添加验证码
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="sendCode">验证码</param>
        public void Add(string account, string sendCode)
        {
            // An empty session, account or code skips storing, so a later Validate for that
            // account finds nothing.
            if (string.IsNullOrEmpty(_SessionId) || string.IsNullOrEmpty(account) || string.IsNullOrEmpty(sendCode))
            {
                return;
            }
            lock (_SendCodeList)
            {
            // Remove matches by account alone, dropping earlier codes of every send type, so one
            // entry per account remains; Monitor locks are re-entrant, so the nested locks in
            // Remove and ClearExpired do not block.
            this.Remove(account);
            ClearExpired();
            SendCodeDescriptor codeDescriptor = new SendCodeDescriptor();
            codeDescriptor.Account = account.Trim();
            // Values are stored trimmed, while Validate compares its inputs as given.
            codeDescriptor.Code = sendCode.Trim();
            codeDescriptor.TimeOut = _TimeOut;
            codeDescriptor.SendType = (int)_SendCodeTypeEnum;
            // The string round trip drops fractional seconds, e.g. 10:00:00.7 is stored as
            // 10:00:00.
            codeDescriptor.BuildDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _SendCodeList.Add(codeDescriptor);
            }
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="account"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public virtual TipsInfo Validate(string account, string code)
        {
            var tips = new TipsInfo();
            bool exist;
            lock (_SendCodeList)
            {
                // Account and code match case-insensitively, and age is measured against each
                // entry's own TimeOut: with TimeOut 5, a code built at 10:00:00 passes at 10:05:00
                // and fails at 10:05:01.
                exist = _SendCodeList.Exists(c => c.Account.Equals(account, StringComparison.OrdinalIgnoreCase)
                    && c.Code.Equals(code, StringComparison.OrdinalIgnoreCase) && c.SendType == (int)this._SendCodeTypeEnum
                    && (DateTime.Now - c.BuildDate).TotalMinutes <= c.TimeOut);
            }
            // A null or empty account or code fails whatever the list holds; on success the
            // TipsInfo is returned as constructed, and the matched code stays stored.
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(code) || !exist)
            {
                tips.State = 0;
                tips.Msg = "对不起，验证码失效或输入错误!";

            }
            return tips;
        }
        /// <summary>
        /// 删除验证码
        /// </summary>
        /// <param name="account"></param>
        public void Remove(string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                return;
            }
            lock (_SendCodeList)
            {
                _SendCodeList.RemoveAll(c => c.Account.Equals(account, StringComparison.OrdinalIgnoreCase));
            }
        }
        /// <summary>
        /// 清除已超时验证码
        /// </summary>
        private static void ClearExpired()
        {
            // Iterates backwards so RemoveAt does not shift entries not yet visited; an entry is
            // removed once its age strictly exceeds its TimeOut.
            lock (_SendCodeList)
            for (int i = _SendCodeList.Count - 1; i >= 0; i--)
            {
                var model = _SendCodeList[i];
                DateTime buildDate = model.BuildDate;
                var MyTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                TimeSpan span = MyTime - buildDate;
                int timeOut = model.TimeOut;
                if (span.TotalMinutes > timeOut)
                {
                    _SendCodeList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// 创建六位随机数
        /// </summary>
        protected string CreateCode()
        {
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            // Four random bytes form an unsigned integer; modulo 899999 gives 0 to 899998, so
            // codes run from 100000 to 999998 and always have six digits.
            int num = 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 899999);
            return num.ToString();
        }
    }



    /// <summary>
    /// 验证码实体
    /// </summary>
    [Serializable]
    class SendCodeDescriptor
    {
        public int SendType { get; set; }

        public int TimeOut { get; set; }

        public string Account { get; set; }

        public string Code { get; set; }

        public DateTime BuildDate { get; set; }

    }

}
