/*
 * Builds one HTTP request from a CSPRequestContent, sends it, and returns the reply as text or as
 * a parsed CSPResponseContent. The base URL comes from CSPConstant.CSPUrl or from the caller.
 * Execute() uses CreateHttpRequest, which shapes headers and body by ApiType and fills key fields
 * through SetSecretValue. Execute(bool) uses CreateHttpRequest(bool), which passes headers through
 * as given and can post a multipart body set by SetMultipartBody. Both builders add the query
 * string through GetRequestUrl. The ExecuteAndGetResponse overloads log the raw text, parse it
 * with CloudAppUtility.Deserialize, and differ only in how they treat HTTP errors and parse
 * failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace UpgradeAccout
{
    /// <summary>
    /// 云应用请求类
    /// </summary>
    public class CSPRequest
    {
        /// <summary>
        /// Multipart prefix, closing text and file body used only by the tagged upload path;
        /// SetMultipartBody must be called before Execute(true) posts data, or the null fields fail
        /// when the body is written.
        /// </summary>
        public string sHead;
        public string sTail;
        public byte[] fileBytes;

        /// <summary>
        /// Selects the body format for the untagged path only. HKJ sends form fields, HKJCXB sends
        /// raw JSON with a JSON content type, a 100-second timeout and keep-alive, and any other
        /// value sends a JSON object URL-encoded as a single form value. The tagged builder never
        /// reads it.
        /// </summary>
        public ApiType ApiType
        {
            get { return _apiType; }
            set { _apiType = value; }
        }
        private CSPRequestContent _requestContent = null;
        private HttpWebRequest _request = null;
        /// <summary>
        /// The value is in milliseconds, as HttpWebRequest.Timeout expects. It defaults to
        /// CSPConstant.CSPTimeOut, but HKJCXB requests ignore it and use 100000.
        /// </summary>
        private int _timeOut = CSPConstant.CSPTimeOut;
        private ApiType _apiType = ApiType.GZQ;

        /// <summary>
        /// The tagged overloads take their flag as a parameter; this field is never read.
        /// </summary>
        public bool tag = false;

        /// <summary>
        /// The full address without its query. It is built once per instance, and GetRequestUrl
        /// appends the query again on each Execute.
        /// </summary>
        private string _requestUrl = string.Empty;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="content"></param>
        public CSPRequest(CSPRequestContent content)
        {
            _requestContent = content;
            // The two strings are joined with no separator added, so one of them must carry the
            // slash between base and relative path.
            _requestUrl = CSPConstant.CSPUrl + _requestContent.RelativeUrl;

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="content"></param>
        /// <param name="timeOut"></param>
        public CSPRequest(CSPRequestContent content, int timeOut)
        {
            _requestContent = content;
            _timeOut = timeOut;
            _requestUrl = CSPConstant.CSPUrl + _requestContent.RelativeUrl;
        }

        /// <summary>
        /// Uses the caller's base URL in place of CSPConstant.CSPUrl and keeps the default timeout.
        /// </summary>
        public CSPRequest(string requestUrl, CSPRequestContent content)
        {
            _requestContent = content;
            _requestUrl = requestUrl + _requestContent.RelativeUrl;
        }

        /// <summary>
        /// 执行HTTP请求
        /// </summary>
        /// <returns></returns>
        public string Execute()
        {
            CreateHttpRequest();
            // HttpWebRequest throws WebException for error status codes, so only successful
            // replies get here. If the cast yields null, GetResponseContent returns an empty
            // string.
            using (HttpWebResponse response = _request.GetResponse() as HttpWebResponse)
            {
                return GetResponseContent(response);
            }
        }

        /// <summary>
        /// With tag true, a POST sends sHead, fileBytes and sTail as the body. With tag false, it
        /// sends the JSON-style body built from PostDataDic.
        /// </summary>
        public string Execute(bool tag)
        {
            CreateHttpRequest(tag);
            using (HttpWebResponse response = _request.GetResponse() as HttpWebResponse)
            {
                return GetResponseContent(response);
            }
        }

        /// <summary>
        /// 执行HTTP请求并取得Response
        /// </summary>
        /// <returns></returns>
        public CSPResponseContent ExecuteAndGetResponse()
        {
            string content = string.Empty;
            try
            {
                // Any failure, whether network, HTTP status or other, is logged and rethrown
                // wrapped. Callers therefore see only the outer message, with the cause in
                // InnerException.
                content = this.Execute();
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                throw new Exception("请求服务器出错", ex);
            }

            LoggerAdapter.Info("content==>" + content);
            try
            {
                Hashtable hbContent = CloudAppUtility.Deserialize(content);
                // IsSuccess is set true whenever the text parses. The reply's own status has to be
                // read from HbResult.
                return new CSPResponseContent(content, hbContent, true, string.Empty);
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                throw new Exception("返回数据解析出错", ex);
            }
        }

        public CSPResponseContent ExecuteAndGetResponse(string errType)
        {
            string content = string.Empty;
            
            bool isError = false;
            try
            {
                // Only WebException is caught here. When the server answered with an error status,
                // its body is read instead, so the server's error JSON still reaches the caller.
                content = this.Execute();
            }
            catch (WebException ex)
            {
                isError = true;
                LoggerAdapter.Error(ex.Message, ex);
                // ex.Response is null when no reply arrived (DNS failure, timeout); that is
                // reported as the other overloads do. Non-WebException errors are not caught at all.
                if (ex.Response == null)
                {
                    throw new Exception("请求服务器出错", ex);
                }
                using (Stream respStream = ex.Response.GetResponseStream())
                {
                    using (StreamReader resultsr = new StreamReader(respStream, Encoding.UTF8))
                    {
                        content = resultsr.ReadToEnd();
                    }
                }
            }

            LoggerAdapter.Info("content==>" + content);
            try
            {
                Hashtable hbContent = CloudAppUtility.Deserialize(content);
                // For example, a 404 reply of {"msg":"x"} gains success="false". A reply that
                // already has a success key keeps its own value, and a successful reply is left
                // unchanged.
                if (isError && !hbContent.ContainsKey("success"))
                {
                    hbContent.Add("success","false");
                }
                return new CSPResponseContent(content, hbContent, true, string.Empty);
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                throw new Exception("返回数据解析出错", ex);
            }
        }

        public CSPResponseContent ExecuteAndGetResponse(bool tag)
        {
            string content = string.Empty;
            try
            {
                content = this.Execute(tag);
            }
            catch (WebException ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                // The original Response is passed on, so callers can still read the status code
                // and error body from the rethrown WebException.
                throw new WebException("请求服务器出错", ex, WebExceptionStatus.UnknownError, ex.Response);
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                throw new Exception("请求服务器出错", ex);
            }


            LoggerAdapter.Info("content==>" + content);
            try
            {
                Hashtable hbContent = CloudAppUtility.Deserialize(content);
                return new CSPResponseContent(content, hbContent, true, string.Empty);
            }
            catch (Exception ex)
            {
                try
                {
                    // Fallback for text that does not parse, such as plain text or HTML. The
                    // result carries only StrResult, with HbResult null and IsSuccess false.
                    return new CSPResponseContent(content);
                }
                catch
                {
                    LoggerAdapter.Error(ex.Message, ex);
                    throw new Exception("返回数据解析出错", ex);
                }
            }
        }

        #region private methods

        /// <summary>
        /// 创建HTTP请求
        /// </summary>
        private void CreateHttpRequest()
        {
            string requestUrl = GetRequestUrl();

            // The scheme check ignores case. ServerCertificateValidationCallback is a static
            // setting, so this callback then applies to every request in the process.
            if (requestUrl.StartsWith("https", true, null))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                _request = WebRequest.CreateDefault(new Uri(requestUrl)) as HttpWebRequest;
            }
            else
            {
                _request = WebRequest.Create(requestUrl) as HttpWebRequest;
            }


            // Starts as GET and is changed before any body is written, because GetRequestStream on
            // a GET request throws.
            _request.Method = "GET";

            // Both branches set the headers before the body, because a header added after
            // GetRequestStream would throw once the stream is open.
            if (this.ApiType == ApiType.HKJCXB)
            {
                // Runs before SetPostData, because that method opens the request stream, and
                // headers added after that would fail.
                SetHeadData(); //请求头
                if (_requestContent.RequestType == HttpRequestTypeEnum.POST)
                {
                    _request.Method = "POST";
                    SetPostData(); // post数据
                }

                //超时时间：一般指连接时间和限制时间，超时几秒都会触发异常终止该操作。
                _request.Timeout = 100000;
                //HTTP 持续连接，指HTTP在完成请求和响应之后不断开连接，以便发送新请求时用
                //不用反复重建新连接，从而提高通讯效率，该属性默认为true
                _request.KeepAlive = true;
            }
            else
            {
                // Headers here are only added when HeadDataDic is non-empty. An empty or null
                // dictionary sends none.
                SetHeadData(); //请求头
                if (_requestContent.RequestType == HttpRequestTypeEnum.POST)
                {
                    _request.Method = "POST";
                    SetPostData(); // post数据
                }

                // Non-HKJCXB requests close the connection after each reply and use the timeout
                // given to the constructor.
                _request.Timeout = _timeOut;
                _request.KeepAlive = false;
            }


            //UploadFile为PUT
            if (_requestContent.RequestType == HttpRequestTypeEnum.PUT)
            {
                // The method is set to PUT before the body is written, since a GET request has no
                // request stream.
                _request.Method = "PUT";
                // For PUT the branch above writes no body, because its check is for POST only.
                // This call therefore writes the one body, in the same ApiType format as POST.
                SetPostData(); // post数据

                _request.Timeout = _timeOut;
                _request.KeepAlive = false;
            }
        }

        /// <summary>
        /// 创建HTTP请求
        /// </summary>
        private void CreateHttpRequest(bool tag)
        {
            // Unlike the untagged builder, this path never calls SetSecretValue on headers or body
            // and ignores ApiType. Key fields are filled only in the query string.
            string requestUrl = GetRequestUrl();
            if (requestUrl.StartsWith("https", true, null))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                _request = WebRequest.CreateDefault(new Uri(requestUrl)) as HttpWebRequest;
            }
            else
            {
                _request = WebRequest.Create(requestUrl) as HttpWebRequest;
            }

            _request.Method = "GET";
            SetHeadData(tag); //请求头

            if (_requestContent.RequestType == HttpRequestTypeEnum.POST)
            {
                _request.Method = "POST";
                SetPostData(tag); // post数据
            }

            // PUT and DELETE only change the method here. Neither writes a body, because
            // SetPostData(bool) runs for POST alone.
            if (_requestContent.RequestType == HttpRequestTypeEnum.PUT)
            {
                _request.Method = "PUT";
            }

            if (_requestContent.RequestType == HttpRequestTypeEnum.DELETE)
            {
                _request.Method = "DELETE";
            }

            // These overwrite any KeepAlive set from a Connection header, so tagged requests
            // always close the connection.
            _request.Timeout = _timeOut;
            _request.KeepAlive = false;

        }

        //证书验证
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the platform's own validation found no chain,
            // name or availability error.
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// 获取请求地址（暂不处理Query部分为一个字典）
        /// </summary>
        /// <returns></returns>
        private string GetRequestUrl()
        {
            string urlResult = _requestUrl;

            // The content's dictionary is changed in place by SetSecretValue, so the filled values
            // stay in it for later calls.
            if (_requestContent.UrlDataDic != null && _requestContent.UrlDataDic.Count != 0)
            {
                SetSecretValue(_requestContent.UrlDataDic);
                string sData = string.Empty;
                foreach (KeyValuePair<string, string> kv in _requestContent.UrlDataDic)
                {
                    // Keys are never encoded. Values are URL-encoded except the literal "true" and
                    // "false". For example, {a:"x y", b:"true"} gives base?a=x+y&b=true.
                    if (kv.Value == "true" || kv.Value == "false")
                    {
                        sData = string.Format("{0}&{1}={2}", sData, kv.Key, kv.Value);
                    }
                    else
                    {
                        sData = string.Format("{0}&{1}={2}", sData, kv.Key, HttpUtility.UrlEncode(kv.Value));
                    }

                }

                if (!string.IsNullOrEmpty(sData))
                {
                    // 去掉首位的&
                    sData = sData.Substring(1);
                    urlResult = string.Format("{0}?{1}", urlResult, sData);

                    // Logs only the base address, so query values, including filled keys, are not
                    // written to the log.
                    LoggerAdapter.Info("url==>" + _requestUrl);
                }
            }
            else
            {
                LoggerAdapter.Info("url==>" + urlResult);
            }

            return urlResult;
        }

        /// <summary>
        /// 获取返回结果
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private string GetResponseContent(HttpWebResponse response)
        {
            string content = string.Empty;
            // A null response yields an empty string. The body is always decoded as UTF-8,
            // whatever charset the reply declares.
            if (response != null)
            {
                using (Stream respStream = response.GetResponseStream())
                {
                    using (StreamReader resultsr = new StreamReader(respStream, Encoding.UTF8))
                    {
                        content = resultsr.ReadToEnd();
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// 设置请求头部信息
        /// </summary>
        private void SetHeadData()
        {
            // Header values are URL-encoded, so "a b" is sent as "a+b". Restricted names such as
            // Content-Type or Accept make Headers.Add throw. The tagged overload instead maps
            // those names to request properties.
            if (_requestContent.HeadDataDic != null && _requestContent.HeadDataDic.Count != 0)
            {
                SetSecretValue(_requestContent.HeadDataDic);
                // HKJCXB only gets the JSON content type when HeadDataDic is non-empty.
                if(this.ApiType == ApiType.HKJCXB) _request.ContentType = "application/json";

                foreach (KeyValuePair<string, string> kv in _requestContent.HeadDataDic)
                {
                    _request.Headers.Add(kv.Key, HttpUtility.UrlEncode(kv.Value));
                }
            }
        }

        /// <summary>
        /// 设置请求头部信息
        /// </summary>
        private void SetHeadData(bool tag)
        {
            if (_requestContent.HeadDataDic != null && _requestContent.HeadDataDic.Count != 0)
            {
                // Values are added verbatim here, with no URL encoding and no key filling.
                foreach (KeyValuePair<string, string> kv in _requestContent.HeadDataDic)
                {
                    if (kv.Key == "Content-Type")
                    {
                        _request.ContentType = kv.Value;
                    }
                    else if (kv.Key == "Accept")
                    {
                        if (kv.Value == "application/javascript, application/json")
                        {
                            _request.Accept = kv.Value;
                        }
                        else
                        {
                            _request.Accept = "*/*";
                        }
                    }
                    else if (kv.Key == "Connection")
                    {
                        _request.KeepAlive = false;
                    }
                    else if (kv.Key == "Content-Length")
                    {
                        // Convert.ToInt32 throws on a non-numeric value. When a POST body is
                        // written, ContentLength is set again from the real byte count.
                        _request.ContentLength = Convert.ToInt32(kv.Value);
                    }
                    else if (kv.Key == "Accept-Encoding")
                    {
                        _request.Headers.Add(kv.Key, kv.Value);
                    }
                    else if (kv.Key == "Accept-Language")
                    {
                        _request.Headers.Add(kv.Key, kv.Value);
                    }
                    else
                    {
                        _request.Headers.Add(kv.Key, kv.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the three parts without encoding them. sHead and sTail become UTF-8 only when the
        /// body is written, so they must already hold the boundary lines and part headers.
        /// </summary>
        public void SetMultipartBody(string head, string tail, byte[] bytes)
        {
            sHead = head;
            sTail = tail;
            fileBytes = bytes;
        }

        /// <summary>
        /// 设置请求表单信息
        /// </summary>
        private void SetPostData()
        {
            // The form content type is set even when PostDataDic is empty and no body follows.
            if(this.ApiType != ApiType.HKJCXB)
            {
                _request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            }
            // With an empty or null PostDataDic no body is written, and a POST is sent with no
            // content.
            if (_requestContent.PostDataDic != null && _requestContent.PostDataDic.Count > 0)
            {
                SetSecretValue(_requestContent.PostDataDic);

                StringBuilder sbPostData = new StringBuilder(256);
                string postData = string.Empty;
                if (this.ApiType == ApiType.HKJ)
                {
                    foreach (KeyValuePair<string, string> kv in _requestContent.PostDataDic)
                    {
                        // HKJ values are URL-encoded, so a value holding & or = stays one form field.
                        sbPostData.Append(string.Format("{0}={1}&", kv.Key, HttpUtility.UrlEncode(kv.Value)));
                    }
                    // 删除尾部的&
                    sbPostData.Remove(sbPostData.Length - 1, 1);

                    postData = sbPostData.ToString();
                }
                else if (this.ApiType == ApiType.HKJCXB)
                {
                    // HKJCXB requires a "Json" entry, or the indexer throws KeyNotFoundException.
                    // Its value is sent unencoded as the whole body.
                    postData = _requestContent.PostDataDic["Json"];
                    if (!string.IsNullOrEmpty(_requestContent.PostDataPre)) postData = _requestContent.PostDataPre + "=" + postData;
                }
                else
                {
                    sbPostData.Append("{");

                    foreach (KeyValuePair<string, string> kv in _requestContent.PostDataDic)
                    {
                        // Values are JSON-escaped, so a quote inside a value stays in the string.
                        // The result is then URL-encoded as one form value, e.g. PostDataPre
                        // "data" gives data=%7b%22a%22%3a%221%22%7d.
                        sbPostData.Append(string.Format("\"{0}\":\"{1}\",", kv.Key, HttpUtility.JavaScriptStringEncode(kv.Value)));
                    }

                    // 删除尾部的,以便最后加上}
                    sbPostData.Remove(sbPostData.Length - 1, 1);
                    sbPostData.Append("}");

                    postData = HttpUtility.UrlEncode(sbPostData.ToString());
                    if (!string.IsNullOrEmpty(_requestContent.PostDataPre)) postData = _requestContent.PostDataPre + "=" + postData;
                }


                LoggerAdapter.Info("postData length==>" + postData.Length);
                UTF8Encoding utf8Encoding = new UTF8Encoding();
                // ContentLength must be the UTF-8 byte count, not the string length. A raw HKJCXB
                // JSON value with Chinese text has more bytes than characters.
                byte[] postDatabytes = utf8Encoding.GetBytes(postData);
                _request.ContentLength = postDatabytes.Length;
                using (Stream reqStream = _request.GetRequestStream())
                {
                    reqStream.Write(postDatabytes, 0, postDatabytes.Length);
                }
            }
        }

        /// <summary>
        /// 设置请求表单信息
        /// </summary>
        private void SetPostData(bool tag)
        {
            // Even the multipart branch needs PostDataDic to have at least one entry, although
            // only sHead, fileBytes and sTail are sent.
            if (_requestContent.PostDataDic != null && _requestContent.PostDataDic.Count > 0)
            {
                if (tag)
                {
                    byte[] headBytes = Encoding.UTF8.GetBytes(sHead);
                    byte[] tailBytes = Encoding.UTF8.GetBytes(sTail);

                    // The length is declared before the stream opens, and the three writes must
                    // total exactly this many bytes.
                    _request.ContentLength = headBytes.Length + fileBytes.Length + tailBytes.Length;
                    // Sends the body without waiting for a 100-Continue reply. This is set on the
                    // ServicePoint, which is shared by requests to the same host.
                    _request.ServicePoint.Expect100Continue = false;
                    // Gzip replies are decompressed before GetResponseContent reads them as UTF-8.
                    _request.AutomaticDecompression = DecompressionMethods.GZip;
                    using (Stream reqStream = _request.GetRequestStream())
                    {
                        reqStream.Write(headBytes, 0, headBytes.Length);
                        reqStream.Write(fileBytes, 0, fileBytes.Length);

                        reqStream.Write(tailBytes, 0, tailBytes.Length);
                    }
                }
                else
                {
                    StringBuilder sbPostData = new StringBuilder();
                    string postData = string.Empty;

                    // hasUK reflects only the last entry, because each pass resets it. The closing
                    // step below depends on the final key alone.
                    bool hasUK = false;
                    sbPostData.Append("{");
                    foreach (KeyValuePair<string, string> kv in _requestContent.PostDataDic)
                    {
                        if (kv.Key.ToLower() == "saveDtGlAccountMap".ToLower() || kv.Key.ToLower() == "addAccount".ToLower())
                        {
                            hasUK = true;
                            // Such a value is sent raw, with no escaping. For example,
                            // {addAccount:"x=1&y=2"} builds {x=1&y=2&. Removing the last and first
                            // characters leaves x=1&y=2.
                            sbPostData.Append(string.Format("{0}&", kv.Value));
                        }
                        else
                        {
                            hasUK = false;
                            sbPostData.Append(string.Format("\"{0}\":\"{1}\",", kv.Key, HttpUtility.JavaScriptStringEncode(kv.Value)));
                        }
                    }

                    // 删除尾部的,以便最后加上}
                    sbPostData.Remove(sbPostData.Length - 1, 1);

                    if (!hasUK)
                    {
                        sbPostData.Append("}");
                    }
                    else
                    {
                        sbPostData.Remove(0, 1);
                    }


                    postData = sbPostData.ToString();

                    // Unlike the untagged path, the body is not URL-encoded, and no content type
                    // is set here. It has to come from a Content-Type header.
                    if (!string.IsNullOrEmpty(_requestContent.PostDataPre)) postData = _requestContent.PostDataPre + "=" + postData;

                    UTF8Encoding utf8Encoding = new UTF8Encoding();
                    byte[] postDatabytes = utf8Encoding.GetBytes(postData);
                    _request.ContentLength = postDatabytes.Length;
                    using (Stream reqStream = _request.GetRequestStream())
                    {
                        reqStream.Write(postDatabytes, 0, postDatabytes.Length);
                    }
                }

            }
        }

        /// <summary>
        /// Changes the dictionary in place. appKey and appSecret are filled only when present and
        /// empty. client_id, client_secret, appUniqueCode and originCode are always overwritten
        /// with decrypted constants, and appUniqueCode uses the same AppKey constant as appKey.
        /// </summary>
        private void SetSecretValue(Dictionary<string, string> dic)
        {
            if (dic != null && dic.Count > 0)
            {
                if (dic.ContainsKey("appKey"))
                {
                    if (string.IsNullOrEmpty(dic["appKey"])) dic["appKey"] = CloudAppUtility.Decrypto(CSPConstant.AppKey);
                }
                if (dic.ContainsKey("appSecret"))
                {
                    if (string.IsNullOrEmpty(dic["appSecret"])) dic["appSecret"] = CloudAppUtility.Decrypto(CSPConstant.AppSecret);
                }
                if (dic.ContainsKey("client_id"))
                {
                    dic["client_id"] = CloudAppUtility.Decrypto(CSPConstant.ClientID);
                }
                if (dic.ContainsKey("client_secret"))
                {
                    dic["client_secret"] = CloudAppUtility.Decrypto(CSPConstant.ClientSecret);
                }
                if (dic.ContainsKey("appUniqueCode"))
                {
                    dic["appUniqueCode"] = CloudAppUtility.Decrypto(CSPConstant.AppKey);
                }
                if (dic.ContainsKey("originCode"))
                {
                    dic["originCode"] = CloudAppUtility.Decrypto(CSPConstant.OriginCode);
                }
            }
        }

        #endregion
    }
}
