/*
 * Keeps verification codes in a process-wide dictionary keyed by a session id, each code valid for
 * five minutes. An instance binds to one id when it is constructed. Add replaces that id's code,
 * Validate checks it, and Remove drops it, while ClearExpired purges stale entries for all ids.
 * Every access to the shared dictionary is made under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class VerificationCodeBLL
    {


        /// <summary>
        /// Static, so every instance shares it; an entry lasts until Remove, a replacing Add or
        /// ClearExpired.
        /// </summary>
        private static Dictionary<string, VerificationCodeDescriptor> _VerificationCodeDictionary = new Dictionary<string, VerificationCodeDescriptor>();

        private string _SessionId;

        [Serializable]
        internal class VerificationCodeDescriptor
        {
            public string Code { get; set; }

            public DateTime ExpiredDate { get; set; }
        }


        public VerificationCodeBLL()
        {
            //修改验证码id为唯一性
            _SessionId = StringHelper.SessionId();
        }
        /// <summary>
        /// A null or empty id falls back to a generated one, as in the parameterless constructor.
        /// </summary>
        public VerificationCodeBLL(string sessionId)
        {

            if (string.IsNullOrEmpty(sessionId))
            {
                _SessionId = StringHelper.SessionId();
                return;
            }
            _SessionId = sessionId;
        }

        public void Add(string verificationCode)
        {
            if (string.IsNullOrEmpty(_SessionId) || string.IsNullOrEmpty(verificationCode))
            {
                return;
            }
            // Remove takes the same lock again, which C# allows on the same thread; removing first
            // keeps Dictionary.Add from throwing on a repeated id.
            lock (_VerificationCodeDictionary)
            {
                Remove();
                VerificationCodeDescriptor VerificationCodeDescriptor = new VerificationCodeDescriptor();
                // The stored code is trimmed, but Validate does not trim its input, so a guess
                // with surrounding spaces does not match.
                VerificationCodeDescriptor.Code = verificationCode.Trim();
                VerificationCodeDescriptor.ExpiredDate = DateTime.Now.AddMinutes(5);
                _VerificationCodeDictionary.Add(_SessionId, VerificationCodeDescriptor);
            }

        }


        public TipsInfo Validate(string verificationCode)
        {
            TipsInfo tips = new TipsInfo();
            VerificationCodeDescriptor descriptor = null;
            // Only the lookup is locked; the descriptor is checked afterwards and left in place,
            // so a code can be validated repeatedly until it expires or is removed.
            lock (_VerificationCodeDictionary)
            {
                if (!string.IsNullOrEmpty(_SessionId))
                {
                    _VerificationCodeDictionary.TryGetValue(_SessionId, out descriptor);
                }
            }
            if (string.IsNullOrEmpty(_SessionId) || string.IsNullOrEmpty(verificationCode) || descriptor == null)
            {
                tips.State = 0;
                tips.Msg = "对不起，验证码输入错误!";
                return tips;
            }
            // Expiry is checked before the code, so after five minutes every input gets the expiry
            // message.
            if (descriptor.ExpiredDate < DateTime.Now)
            {
                tips.State = 0;
                tips.Msg = "对不起，验证码已过期!";
                return tips;
            }
            try
            {
                // The comparison ignores case, so "AB12" matches "ab12".
                if (!descriptor.Code.Equals(verificationCode, StringComparison.OrdinalIgnoreCase))
                {
                    tips.State = 0;
                    tips.Msg = "对不起，验证码输入错误!";
                }
            }
            catch (Exception ex)
            {
                WebLogHelper.Add(DbHelper.DbContext(), WebLogTypeEnum.Error, ex.Message);
                tips.State = 0;
                tips.Msg = "对不起，验证码已过期!";
            }
            return tips;
        }


        public void Remove()
        {
            if (string.IsNullOrEmpty(_SessionId))
            {
                return;
            }
            lock (_VerificationCodeDictionary)
            {
                _VerificationCodeDictionary.Remove(_SessionId);
            }
        }

        /// <summary>
        /// Returns null when nothing was removed and otherwise a message with the count.
        /// </summary>
        [AutoTask]
        private static string ClearExpired()
        {
            string resultMsg = null;
            int count = 0;
            lock (_VerificationCodeDictionary)
            {
                // The loop runs over a copy of the keys so entries can be removed during it; an
                // entry is removed once the current time is past its ExpiredDate.
                foreach (string key in _VerificationCodeDictionary.Keys.ToList())
                {
                    try
                    {
                        DateTime expiredDate = _VerificationCodeDictionary[key].ExpiredDate;
                        TimeSpan timeSpan = DateTime.Now - expiredDate;
                        if (timeSpan.TotalMinutes > 0)
                        {
                            _VerificationCodeDictionary.Remove(key);
                            count++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error stops the sweep early and returns the error text; entries
                        // removed before it stay removed.
                        resultMsg = "验证码缓存数据清理失败:" + ex.Message;
                        return resultMsg;
                    }
                }
            }
            if (count > 0)
            {
                resultMsg = string.Format("验证码缓存数据定时清理,清理数:{0}", count);
            }
            return resultMsg;

        }


    }






}
