/*
 * Hashes the input and a fixed key with MD5, adds the two digests byte by byte and writes each sum
 * as hex. A separate helper maps each character of a string to its index in a fixed character set
 * and joins the indexes with commas.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ValsaLia
{
    public class Md5
    {
        /// <summary>
        /// 混淆MD5编号
        /// </summary>
        /// <param name="s">需要编号的字符串</param>
        /// <returns>处理后的MD5编号</returns>
        public  string Get_Md5(string s)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            Encoding enc = Encoding.GetEncoding("UTF-8");
            string key = "YOUR_HASH_KEY";
            byte[] hashPassword = md5.ComputeHash(enc.GetBytes(s));
            byte[] hashKey = md5.ComputeHash(enc.GetBytes(key));
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < hashPassword.Length; i++)
            {
                // A byte sum runs from 0 to 510, so it can take three hex digits (0xF0 + 0x20
                // gives "110"), and the result can be longer than 32 characters; PadLeft turns 5
                // into "05".
                sb.Append((hashPassword[i] + hashKey[i]).ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }
        public string Jiami(string s)
        {
            return Get_Md5(s);
        }
        /// <summary>
        /// 将md5格式数据转换为数字
        /// </summary>
        public string Md5_Num(string s)
        {
            string ss = "";
            for (int i = 0; i < s.Length; i++)
            {
                // Commas go only between entries, so an empty input returns "".
                if (i < s.Length - 1)
                {
                    ss += GetNum(s[i].ToString()).ToString() + ",";
                }
                else
                {
                    ss += GetNum(s[i].ToString()).ToString();
                }
            }
            return ss;
        }
        /// <summary>
        /// 根据94个验证位得到相应的数据
        /// </summary>
        private int GetNum(string C)
        {
            string S = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789~!@#$%^&*()_+-={}[]:\";'<>?,./\\| ";
            // Characters missing from the set give -1.
            int S1 = S.IndexOf(C);
            if(S1<0)
            {
                return -1;
            }
            return S1;
        }
    }
}
