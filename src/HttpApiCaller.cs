/*
 * Posts form-encoded data synchronously and passes the UTF-8 response text to a callback while the
 * response is still open; ApiUrl and the api path are joined as plain strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace UpgradeAccout
{
    /// <summary>
    /// 以表单POST调用ApiUrl下的接口，把返回内容交给回调
    /// </summary>
    public class HttpApiCaller
    {
        public string ApiUrl { get; set; }

        public static string AppName { get; set; }

        public void Request(string api, Dictionary<string, string> parms, Action<string> callback)
        {
            // Values are URL-encoded but keys go out as given, so keys must already be form-safe;
            // a value of "a b&c" under key q becomes q=a+b%26c.
            string body = string.Join("&", parms.Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value)));
            byte[] datas = Encoding.UTF8.GetBytes(body);
            HttpWebRequest request = WebRequest.Create(ApiUrl + api) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            request.ContentLength = datas.Length;
            // Timeout covers GetRequestStream and GetResponse, not the later read of the body.
            request.Timeout = CSPConstant.CSPTimeOut;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(datas, 0, datas.Length);
            }
            // GetResponse throws WebException for error status codes, so the callback is not
            // called for them.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                callback(reader.ReadToEnd());
            }
        }
    }
}
