/*
 * Builds the URL-encoded form body for a phone verification request and parses the server's JSON
 * reply. GetCodeData DES-encrypts the password and phone number with one timestamp, serializes the
 * data to JSON and escapes it, while GetResult reads the reply.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.IO;

namespace AlleMex
{
    class CPhoneCodeMgr
    {
        /// <summary>
        /// 服务器端验证手机 数据参数
        /// </summary>
        public struct PhoneCodeData
        {
            /// <summary>
            /// Newtonsoft writes these public fields under their own names, so renaming one changes
            /// the JSON key that is sent.
            /// </summary>
            public string action;
            public string phonenumber;
            public string code;
            public string password;
            public string aes;
            public string date;
        }
        /// <summary>
        /// 服务器端和手机验证 返回值
        /// </summary>
        public struct PhoneCodeResult
        {
            public string state;
            public string message;
        }




        /// <summary>
        /// 发送数据格式
        /// 服务器端 发送验证校验码 到手机
        /// </summary>
        public static string GetCodeData(string aAction, string sPhoneNum, string sCode, string sPassword)
        {
            // One timestamp feeds both the IV and the date field, so the date string holds the
            // hour, minute, second and day used in the IV.
            DateTime aNow = System.DateTime.Now;
            PhoneCodeData aData = new PhoneCodeData();
            aData.action = aAction;
            aData.phonenumber = sPhoneNum;

            aData.code = sCode; 
            // A null or empty password is sent as an empty string rather than encrypted.
            if (string.IsNullOrEmpty(sPassword ))
                aData.password = "" ;
            else
                aData.password = getDESCode(sPassword, "KEY_HERE", aNow.ToString("HHmmssdd"));
            // "HHmmssdd" yields eight ASCII digits, the 8-byte IV DES needs. For example, 14:05:09
            // on the 23rd gives "14050923".
            aData.aes = getDESCode(sPhoneNum, "KEY_HERE", aNow.ToString("HHmmssdd"));
            aData.date = aNow.ToString("yyyy-MM-dd HH:mm:ss");
            string apost = JsonConvert.SerializeObject(aData);
            // Escaping keeps & or = inside the JSON from splitting the form value.
            apost = System.Uri.EscapeDataString(apost);      //进行post 数据编码
            apost = string.Format("json={0}", apost);
            return apost;
                
        }

        /// <summary>
        /// 数据格式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string getMD5(string str)
        {
            // Hashes UTF-16 little-endian bytes, then URL-escapes the Base64 because it can
            // contain +, / and =.
            byte[] result = Encoding.Unicode.GetBytes(str);
            MD5 md5 = MD5.Create();
            byte[] output = md5.ComputeHash(result);
            return System.Uri.EscapeDataString(Convert.ToBase64String(output));
        }


        /// <summary>
        /// 获取DES编码方式
        /// </summary>
        /// <param name="str"></param>
        /// <param name="des_key"></param>
        /// <param name="des_iv"></param>
        /// <returns></returns>
        public static string getDESCode(string str, string des_key, string des_iv)
        {
            var DES = new DESCryptoServiceProvider();
            byte[] key = Encoding.ASCII.GetBytes(des_key);
            byte[] iv = Encoding.ASCII.GetBytes(des_iv);
            byte[] byStr = Encoding.UTF8.GetBytes(str);
            // The key and IV must each be 8 bytes, or setting them throws.
            DES.Key = key;
            DES.IV = iv;
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(byStr, 0, byStr.Length);
            // Writes the padded final block; without it the output is cut short.
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// 获取返回值
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static PhoneCodeResult GetResult(string Data)
        {
            // Fields missing from the reply stay null.
            return JsonConvert.DeserializeObject<PhoneCodeResult>(Data);
        }
          
    }
}
