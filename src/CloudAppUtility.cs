/*
 * Parses cloud replies into a Hashtable, and wraps MD5 hashing and a pass-through for config
 * values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace UpgradeAccout
{
    /// <summary>
    /// 云接口返回值解析与加密工具
    /// </summary>
    public class CloudAppUtility
    {
        /// <summary>
        /// 把JSON对象解析为Hashtable，嵌套对象为Dictionary&lt;string, object&gt;，数组为object[]
        /// </summary>
        public static Hashtable Deserialize(string json)
        {
            // Only a JSON object deserializes to a dictionary, so an array or scalar root fails
            // the cast with InvalidCastException.
            return new Hashtable((Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json));
        }

        public static string GettMD5(string str)
        {
            return MD5.GetMD5_32(str);
        }

        /// <summary>
        /// 配置中的值按发送时的原样保存，原样返回
        /// </summary>
        public static string Decrypto(string str)
        {
            return str;
        }
    }
}
