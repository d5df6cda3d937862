/*
 * Static helpers that turn strings, byte arrays and files into hashes or ciphertexts and back. The
 * MD5 overloads and MD5Abstract hash their input and render the digest as lowercase hex.
 * StringEncrypt and StringDecrypt form a pair: each UTF-8 byte becomes two characters of a
 * 62-character alphabet, with a random value mixed in and stored alongside. The DES and AES pairs
 * derive a fixed-size key from a string and exchange Base64 ciphertext. StringDecrypt, DesDecrypt
 * and AesDecrypt catch decryption failures and return "" or null, while RsaDecrypt lets exceptions
 * propagate.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ValsaLia.Utils
{
    public class EncryptHelper
    {
        /// <summary>
        /// md5加密一次
        /// </summary>
        /// <param name="s">需要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string MD5(string s)
        {
            try
            {
                MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();//实例化一个md5对像
                // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
                byte[] result = md5CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(s));
                StringBuilder sb = new StringBuilder();
                // Each of the 16 digest bytes becomes two hex digits, for example 0x0A becomes
                // "0a", so the result is always 32 characters.
                for (int i = 0; i < result.Length; i++)
                {
                    //x2代表十六进制数
                    sb.Append(result[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the inner message, so a caller
                // cannot catch the original type, such as the ArgumentNullException raised for a
                // null s.
                throw new Exception("MD5 fail,error:" + e.Message);
            }
        }
        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="bytedata">需要加密的字节数组</param>
        /// <returns></returns>
        public static string MD5(byte[] bytedata)
        {
            try
            {
                // Same as the string overload, but the caller chooses the encoding, so
                // MD5(Encoding.UTF8.GetBytes(s)) equals MD5(s).
                MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();//实例化一个md5对像
                // 加密后是一个字节类型的数组  
                byte[] result = md5CryptoServiceProvider.ComputeHash(bytedata);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < result.Length; i++)
                {
                    //x2代表十六进制数
                    sb.Append(result[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("MD5 fail,error:" + e.Message);
            }
        }

        /// <summary>
        /// MD5文件摘要加密
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string MD5Abstract(string filePath)
        {
            // A missing file gives null rather than a hash. The existence check runs on the path
            // as passed, before MapPath converts it.
            if (!IOHelper.FileIsExists(filePath))
            {
                return null;
            }
            filePath = IOHelper.MapPath(filePath);
            FileStream fileStreamObject = new FileStream(filePath, FileMode.Open);
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
            // ComputeHash reads the stream to its end in chunks, so the whole file is hashed
            // without loading it into memory.
            byte[] result = md5CryptoServiceProvider.ComputeHash(fileStreamObject);
            fileStreamObject.Close();
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                //x2代表十六进制数
                sBuilder.Append(result[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }
        /// <summary>
        /// 字符串加密
        /// </summary>
        /// <param name="str">需要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string StringEncrypt(string str)
        {
            // StringDecrypt must use the same characters in the same order, because only their
            // positions carry data.
            string lCode = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            byte[] bStr = Encoding.UTF8.GetBytes(str);
            int rnd, c1, c2;
            int base62 = lCode.Length;
            StringBuilder result = new StringBuilder();
            Random random = new Random();
            // Worked example: 'A' is 65, and with rnd = 3 it becomes 65^3 = 66. Then c1 = 66 % 62
            // = 4 ('E') and c2 = (66/62)*8 + 3 = 11 ('L'), giving "EL". Output is twice the UTF-8
            // byte count, and it differs between calls for the same input.
            for (int i = 0; i < bStr.Length; i++)
            {
                // Next(6) yields 0 to 5, so XOR only changes the low three bits and the byte stays
                // in range.
                rnd = (byte)random.Next(6);
                bStr[i] = (byte)(bStr[i] ^ rnd);
                c1 = bStr[i] % base62;//第一个字符的位置索引
                c2 = bStr[i] / base62;//第二个字符的位置索引
                // rnd is below 8, so it fits under the quotient times 8. The largest index is
                // (255/62)*8 + 5 = 37, which stays inside the alphabet.
                c2 = c2 * 8 + rnd;//第二个字符也存入rnd值
                result.Append(lCode.Substring(c1, 1) + lCode.Substring(c2, 1));
            }
            return result.ToString();
        }
        /// <summary>
        /// 字符串解密
        /// </summary>
        /// <param name="str">需要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public static string StringDecrypt(string str)
        {
            string lCode = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            try
            {
                int k;
                int c1, c2, rnd;
                int j = 0;
                int base62 = lCode.Length;
                // Two characters encode one byte. With an odd length the final pair reads past the
                // end, and the resulting exception is caught below, returning "".
                byte[] bResult = new byte[str.Length / 2];
                for (int i = 0; i < str.Length; i += 2)
                {
                    c1 = lCode.IndexOf(str[i]);//c1
                    c2 = lCode.IndexOf(str[i + 1]);//c2
                    // Reversing "EL": c2 = 11 gives k = 1 and rnd = 3, the byte is 1*62 + 4 = 66,
                    // and 66^3 = 65, which is 'A'.
                    k = c2 / 8;//提取第二个字符中的商值
                    c2 -= k * 8;//除去商值后剩下rnd值
                    bResult[j] = (byte)(k * base62 + c1);
                    bResult[j] = (byte)(bResult[j] ^ c2);
                    j++;
                }
                // Bytes that are not valid UTF-8 decode to replacement characters instead of
                // throwing.
                return Encoding.UTF8.GetString(bResult);
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="strValue">需要加密的字符串</param>
        /// <param name="key">密钥</param>
        /// <returns>加密后的字符串</returns>
        [Obsolete("建议使用AesEncrypt")]
        public static string DesEncrypt(string strValue, string key)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                // A null or empty key falls back to a fixed default. Keys shorter than 8 are
                // padded with '0', and only the first 8 characters are used.
                if (string.IsNullOrEmpty(key))
                {
                    key = "ValsaLia";
                }
                //当密钥过长转为密钥允许范围（超出截断）
                byte[] tempKey, tempIV;
                if (key.Length < 8)
                {
                    key = key.PadRight(8, '0');
                }
                tempKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
                // The IV is "w" followed by the key's first 7 characters, so DesDecrypt recreates
                // it from the key alone. Substring counts characters, so non-ASCII characters make
                // these arrays longer than the 8 bytes DES requires, and the provider throws.
                tempIV = Encoding.UTF8.GetBytes(key.Insert(0, "w").Substring(0, 8));
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(tempKey, tempIV), CryptoStreamMode.Write))
                {
                    // StreamWriter writes UTF-8 by default, which matches the UTF8 decoding in
                    // DesDecrypt.
                    using (StreamWriter sw = new StreamWriter(cs))
                    {
                        sw.Write(strValue);
                        sw.Flush();
                        // FlushFinalBlock must run before ms is read so the padded last block is
                        // present. GetBuffer can be longer than the data, hence the explicit
                        // length of ms.Length.
                        cs.FlushFinalBlock();
                        ms.Flush();
                        //base64编码
                        return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
                    }
                }
            }
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="EncValue">需要解密的字符串</param>
        /// <param name="key">密钥</param>
        /// <returns>解密后的字符串</returns>
        [Obsolete("建议使用AesDecrypt")]
        public static string DesDecrypt(string EncValue, string key)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                //convert from string to byte array
                byte[] buffer = Convert.FromBase64String(EncValue);
                using (MemoryStream ms = new MemoryStream())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        key = "ValsaLia";
                    }
                    //如果小于8位 则用0补足
                    if (key.Length < 8)
                    {
                        key = key.PadRight(8, '0');
                    }
                    byte[] tempKey, tempIV;
                    tempKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
                    // Key and IV derivation must stay identical to DesEncrypt, or the padding
                    // check fails and null is returned.
                    tempIV = Encoding.UTF8.GetBytes(key.Insert(0, "w").Substring(0, 8));

                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(tempKey, tempIV), CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                        cs.FlushFinalBlock();
                        // After FlushFinalBlock the stream holds plaintext with the padding
                        // already removed.
                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // Invalid Base64, a wrong key, or corrupted data all end here as null.
                return null;
            }
        }

        /// <summary>
        /// AES秘钥处理
        /// </summary>
        /// <param name="keyArray">秘钥数组</param>
        /// <returns></returns>
        private static byte[] GetAesKey(byte[] keyArray)
        {
            // Always yields 16 bytes, so AES uses a 128-bit key. Longer input is cut to its first
            // 16 bytes and shorter input is zero-filled, for example "abc" becomes 61 62 63
            // followed by thirteen zeros.
            byte[] resultKeyArray = new byte[16];
            for (int i = 0; i < resultKeyArray.Length; i++)
            {
                if (i >= keyArray.Length)
                {
                    resultKeyArray[i] = 0;
                }
                else
                {
                    resultKeyArray[i] = keyArray[i];
                }
            }
            return resultKeyArray;
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="content">需要加密的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="autoKeyFormat">是否自动处理秘钥到16位</param>
        /// <returns>加密后的字符串</returns>
        public static string AesEncrypt(string content, string key, bool autoKeyFormat = true)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            // With autoKeyFormat false, the UTF-8 key must already be 16, 24 or 32 bytes long, or
            // assigning Key throws.
            if (autoKeyFormat)
            {
                keyArray = GetAesKey(keyArray); //不足16位用0填充
            }
            byte[] byteArray = Encoding.UTF8.GetBytes(content);
            //算法
            Aes rDel = Aes.Create();
            rDel.Key = keyArray;
            // ECB uses no IV, so AesDecrypt needs only the same key, mode and padding to reverse
            // this.
            rDel.Mode = CipherMode.ECB; //加密模式 ECB
            rDel.Padding = PaddingMode.PKCS7; //填充模式 PKCS7
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            var resultArray = cTransform.TransformFinalBlock(byteArray, 0, byteArray.Length);
            return Convert.ToBase64String(resultArray);
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="content">需要解密的字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="autoKeyFormat">是否自动处理秘钥到16位</param>
        /// <returns>解密后的字符串</returns>
        public static string AesDecrypt(string content, string key, bool autoKeyFormat = true)
        {
            // Null, empty or non-Base64 content returns null before the key is touched. A null key
            // still throws from GetBytes.
            if (string.IsNullOrEmpty(content) || !StringHelper.IsBase64(content))
            {
                return null;
            }
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            if (autoKeyFormat)
            {
                keyArray = GetAesKey(keyArray); //  不足16位用0填充
            }
            byte[] encryptArray = Convert.FromBase64String(content);
            Aes rDel = Aes.Create();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB; // 加密模式 ECB
            rDel.Padding = PaddingMode.PKCS7; // 填充模式 PKCS7
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            try
            {
                // A wrong key usually shows up as a padding error here and is turned into null.
                byte[] resultArray = cTransform.TransformFinalBlock(encryptArray, 0, encryptArray.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Rsa加密
        /// </summary>
        /// <param name="content">需要加密的字符串</param>
        /// <param name="publicKey">返回公钥</param>
        /// <param name="privateKey">返回私钥</param>
        /// <returns>加密后的字符串</returns>
        public static string RsaEncrypt(string content, out string publicKey, out string privateKey)
        {
            // Every call creates a fresh key pair, so the only way to decrypt the result is the
            // privateKey returned from that same call.
            RSACryptoServiceProvider rSACryptoServiceProvidercsp = new RSACryptoServiceProvider();
            publicKey = rSACryptoServiceProvidercsp.ToXmlString(false);
            // Passing true includes the private parameters, so this XML string must be kept secret
            // by the caller.
            privateKey = rSACryptoServiceProvidercsp.ToXmlString(true);
            // Uses UTF-16, unlike the UTF-8 used elsewhere in the class, and RsaDecrypt decodes
            // with the same encoding.
            byte[] cPlainText = (new UnicodeEncoding()).GetBytes(content);
            // false selects PKCS#1 v1.5 padding. Content longer than the key size allows throws a
            // CryptographicException.
            byte[] cResult = rSACryptoServiceProvidercsp.Encrypt(cPlainText, false);
            return Convert.ToBase64String(cResult);
        }
        /// <summary>
        /// Rsa解密
        /// </summary>
        /// <param name="content">需要解密的字符串</param>
        /// <param name="decryptKey">解密私钥</param>
        /// <returns>解密后的字符串</returns>
        public static string RsaDecrypt(string content, string decryptKey)
        {
            byte[] cPlainText = Convert.FromBase64String(content);
            RSACryptoServiceProvider rSACryptoServiceProvidercsp = new RSACryptoServiceProvider();
            // The XML must include the private parameters. A public-only key loads here but cannot
            // decrypt, and failures are thrown rather than caught.
            rSACryptoServiceProvidercsp.FromXmlString(decryptKey);
            byte[] cResult = rSACryptoServiceProvidercsp.Decrypt(cPlainText, false);
            return (new UnicodeEncoding()).GetString(cResult);
        }
    }
}
