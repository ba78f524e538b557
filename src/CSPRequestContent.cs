/*
 * Holds the parameters of one HTTP request: headers, form fields, a raw form string, URL
 * parameters, relative URL, request type and a description. The three dictionaries are exposed
 * through getter-only properties that return the same instances, so callers fill them in place
 * rather than replacing them. The constructor sets the description and a flag that the class
 * itself never changes. ToString writes everything as one log line, and the private
 * DictionaryToJSON helper blanks the values of credential keys in that output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UpgradeAccout
{
    /// <summary>
    /// 记录一次请求的全部参数
    /// </summary>
    [Serializable]
    public class CSPRequestContent
    {
        /// <summary>
        /// 请求头中的信息
        /// </summary>
        private Dictionary<string,string> _headDataDic = new Dictionary<string,string>();
        /// <summary>
        /// 请求头中的信息
        /// </summary>
        public Dictionary<string,string> HeadDataDic{get{return _headDataDic;}}
        /// <summary>
        /// 请求的表单（POST）中的数据
        /// </summary>
        private Dictionary<string,string>  _postDataDic = new Dictionary<string,string>();
        /// <summary>
        /// 请求的表单（POST）中的数据
        /// </summary>
        public Dictionary<string,string>  PostDataDic{ get { return _postDataDic; } }
        /// <summary>
        /// 请求的表单（POST）中的数据
        /// </summary>
        private string _postDataPre = string.Empty;
        /// <summary>
        /// 请求的表单（POST）中的数据
        /// </summary>
        public string PostDataPre
        {
            get { return _postDataPre; }
            set { _postDataPre = value; }
        }
        /// <summary>
        /// 请求的URL中的数据
        /// </summary>
        private Dictionary<string,string> _urlDataDic = new Dictionary<string,string>();
        /// <summary>
        /// 请求的URL中的数据
        /// </summary>
        public Dictionary<string,string> UrlDataDic{get { return _urlDataDic; }}
        /// <summary>
        /// 请求的URL
        /// </summary>
        private string _relativeUrl = string.Empty;
        /// <summary>
        /// 请求的URL
        /// </summary>
        public string RelativeUrl
        {
            get { return _relativeUrl; }
            set { _relativeUrl = value; }
        }
        /// <summary>
        /// Each new instance counts as GET until RequestType is set.
        /// </summary>
        private HttpRequestTypeEnum _requestType = HttpRequestTypeEnum.GET;
        /// <summary>
        /// 请求类型 GET 或者 POST
        /// </summary>
        public HttpRequestTypeEnum RequestType
        {
            get { return _requestType; }
            set { _requestType = value; }
        }
		
		private string _uniqueFlag = string.Empty;
        /// <summary>
        /// 请求的唯一标记
        /// </summary>
        public string UniqueFlag
        {
            get { return _uniqueFlag; }
        }
		
		private string _description =  string.Empty;
		/// <summary>
		/// 描述
		/// </summary>
		public string Description
		{
			get{return _description;}
			set{_description = value;}
		}
		
		public CSPRequestContent(string description)
		{
			 // Adds the current millisecond (0–999) to a random integer from 1 to 8 and stores the
			 // sum as text, so the flag ranges from "1" to "1007"; for example, millisecond 500
			 // plus 3 gives "503".
			 _uniqueFlag = (DateTime.Now.Millisecond+ (new Random()).Next(1,9)).ToString();
			 _description = description;
		}

        /// <summary>
        /// 输出当前实例的 System.String 表示形式。
        /// </summary>
        /// <returns>表示当前 System.Object 的 System.String。</returns>
        public override string ToString()
        {
            StringBuilder strB = new StringBuilder(256);
            // The description comes first in square brackets, followed by a brace-wrapped body;
            // for example, [Login]{"RelativeUrl":...}.
            strB.AppendFormat("[{0}]", Description);
            strB.Append("{");
            strB.AppendFormat("\"RelativeUrl\":\"{0}\",",_relativeUrl);
            strB.AppendFormat("\"UrlDataDic\":{0},", DictionaryToJSON(_urlDataDic));
            strB.AppendFormat("\"PostDataPre\":\"{0}\",",_postDataPre);
            strB.AppendFormat("\"PostDataDic\":{0},",DictionaryToJSON(PostDataDic));
            // The enum is written by its member name, such as GET, not by its number.
            strB.AppendFormat("\"RequestType\":\"{0}\",", _requestType);
            strB.AppendFormat("\"HeadDataDic\":{0}", DictionaryToJSON(_headDataDic));
            strB.Append("}");
            return strB.ToString();
        }

        /// <summary>
        /// Writes each pair as "key":"value" with a trailing comma, returning "{}" for a null or
        /// empty dictionary.
        /// </summary>
        private string DictionaryToJSON(Dictionary<string,string> dic)
        {
            StringBuilder strB = new StringBuilder(128);
            strB.Append("{");
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    //屏蔽安全性信息
                    if (item.Key.Equals("appKey") || item.Key.Equals("appSecret") || item.Key.Equals("client_id") || item.Key.Equals("client_secret") || item.Key.Equals("appUniqueCode"))
                    {
                        // The key is kept but its value is written as an empty string, so the
                        // output shows the field was present without showing its value.
                        strB.AppendFormat("\"{0}\":\"{1}\",", item.Key, string.Empty);
                    }
                    else
                        strB.AppendFormat("\"{0}\":\"{1}\",", item.Key, item.Value);
                }
                // Removes the comma left after the last pair; for example, {"a":"1", becomes
                // {"a":"1" before the closing brace is added.
                strB.Remove(strB.Length - 1, 1);
            }
            strB.Append("}");
            return strB.ToString();
        }
    }
}
