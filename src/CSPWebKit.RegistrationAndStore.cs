/*
 * Registers people into an organization through a hand-built form POST, looks up a partner code by
 * serial number, and builds a store purchase URL whose uid is 3DES-encrypted with random bytes
 * that are also RSA-encrypted into the challenge code. It also reads an organization's
 * subscription details for the configured app, forms activation and order-list URLs from per-type
 * configuration, and maps an app id to a product id through a lazily built static list.
 * RegCloudUsersAndJoinOrg turns comma lists into tuples for RegCloudUserAndJoinOrg, and GetBuyUrl
 * calls GetPartnerBySn and BuildChallengeCode before encrypting. Most failures are logged and
 * replaced by "" or a partly filled result object rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

using UpgradeAccout.Base;
using UpgradeAccout.DTO;
using System.Security.Cryptography;
using System.Collections;
using System.Linq;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        #region 用户注册
        /// <summary>
        /// Registers the given people and adds them to orgId in one form POST. Returns the raw
        /// response body on success, and "" on an empty reply, a false result or an exception.
        /// </summary>
        private string RegCloudUserAndJoinOrg(string appKey, string appSecret, string inviteUserName, List<Tuple<string, bool, string>> identify_isMobile_UserNameList, string orgId, string url)
        {
            // Every failure here becomes "", including transport errors, a rejected request and an
            // empty user list, so a caller cannot tell these cases apart from the return value.
            try
            {
                string responseResult = "";
                string retResult = "";
                string param = null;
                #region HTTP调用接口传入参数
                byte[] datas = null;
                // The endpoint is fixed to CSPConstant.CSPUrl plus this path; the url parameter
                // goes only into each user's JSON entry, not into the request address.
                HttpWebRequest httpweb = WebRequest.Create(CSPConstant.CSPUrl + "/special_api/v1/orgAddUser") as HttpWebRequest;
                #endregion
                Encoding encode = Encoding.UTF8;
                string result = string.Empty;

                #region 构建 userInfoArrayList
                // The JSON array body is built by hand, and every caller-supplied value passes
                // through JavaScriptStringEncode, so a name such as Ann"B becomes Ann\"B and
                // cannot end the string early.
                StringBuilder builder = new StringBuilder(256);
                foreach (var item in identify_isMobile_UserNameList)
                {
                    builder.Append("{");
                    // Item2 picks the entry shape: Item1 is the phone number or email and Item3
                    // the display name. Mobile entries also carry two SMS template ids and a
                    // nested smsKv object, while email entries carry only four fields.
                    if (item.Item2)
                    {
                        builder.AppendFormat("\"mobile\":\"{0}\",\"name\":\"{1}\",\"operatorName\":\"{2}\",\"url\":\"{3}\",\"SMS_ID_FOR_EXISTS_USER\":\"SMS_14\",\"SMS_ID_FOR_NEW_USER\":\"SMS_13\"", HttpUtility.JavaScriptStringEncode(item.Item1), HttpUtility.JavaScriptStringEncode(item.Item3), HttpUtility.JavaScriptStringEncode(inviteUserName), HttpUtility.JavaScriptStringEncode(url));
                        builder.Append(",");
                        builder.Append("\"smsKv\":");
                        builder.Append("{");
                        // Inside smsKv, "name" holds the inviter and "username" the invitee, the
                        // reverse of the outer object where "name" is the invitee. The orgName
                        // value is a fixed literal and is not encoded.
                        builder.AppendFormat("\"name\":\"{0}\",\"username\":\"{1}\",\"orgName\":\"{2}\",\"mobile\":\"{3}\",\"url\":\"{4}\"", HttpUtility.JavaScriptStringEncode(inviteUserName), HttpUtility.JavaScriptStringEncode(item.Item3), "公司", HttpUtility.JavaScriptStringEncode(item.Item1), HttpUtility.JavaScriptStringEncode(url));
                        builder.Append("}");
                    }
                    else
                    {
                        builder.AppendFormat("\"email\":\"{0}\",\"name\":\"{1}\",\"operatorName\":\"{2}\",\"url\":\"{3}\"", HttpUtility.JavaScriptStringEncode(item.Item1), HttpUtility.JavaScriptStringEncode(item.Item3), HttpUtility.JavaScriptStringEncode(inviteUserName), HttpUtility.JavaScriptStringEncode(url));
                    }
                    builder.Append("},");
                }
                // Each entry ends with "},", so this drops the trailing comma before the list is
                // wrapped in "[...]". With an empty list there is nothing to drop and Length - 1
                // is -1, so Remove throws; the catch then returns "".
                builder.Remove(builder.ToString().Length - 1, 1);
                #endregion

                #region 调用用户注册并绑定组织
                // Each form value is URL-encoded on its own; the JSON array is wrapped in brackets
                // and encoded as a single value, so two email users give
                // userInfoArrayList=%5B%7B...%7D%2C%7B...%7D%5D. The origin code is decrypted on
                // every call.
                param = string.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}&{8}={9}", "appKey", HttpUtility.UrlEncode(appKey), "appSecret", HttpUtility.UrlEncode(appSecret), "orgId", HttpUtility.UrlEncode(orgId), "originCode", HttpUtility.UrlEncode(CloudAppUtility.Decrypto(CSPConstant.OriginCode)), "userInfoArrayList", HttpUtility.UrlEncode("[" + builder.ToString() + "]"));
                // ASCII is enough here because UrlEncode output is ASCII only, and ContentLength
                // below must equal this byte count.
                datas = Encoding.ASCII.GetBytes(param);
                result = string.Empty;

                httpweb.Method = "POST";
                httpweb.ContentType = "application/x-www-form-urlencoded";
                httpweb.ContentLength = datas.Length;
                #region HTTP 请求
                // ContentLength and Method are set before the request stream is opened, since
                // HttpWebRequest does not accept changes to them afterwards.
                using (Stream stream = httpweb.GetRequestStream())
                {
                    stream.Write(datas, 0, datas.Length);
                    stream.Close();
                }
                // GetResponse throws WebException for an HTTP error status, so such replies go to
                // the catch and return "".
                using (HttpWebResponse response = (HttpWebResponse)httpweb.GetResponse())
                {
                    using (StreamReader readstream = new StreamReader(response.GetResponseStream(), encode))
                    {
                        result = readstream.ReadToEnd();
                    }
                }
                #endregion
                responseResult = result;
                if (string.IsNullOrEmpty(responseResult))
                {
                    LoggerAdapter.Error("RegCloudUserAndJoinOrg:未知原因");
                    return "";
                }
                Hashtable responseTable = CloudAppUtility.Deserialize(responseResult);
                // A missing "result" or "errorCode" key throws NullReferenceException here or at
                // the errorCode read. That falls into the catch, which returns "".
                bool isSuccess = responseTable["result"].ToString().ToLower().Equals("true");
                // On success the whole raw JSON text is returned, not a parsed part of it, so
                // callers must parse it themselves.
                if (isSuccess)
                {
                    retResult = responseResult;
                }
                else
                {
                    // Known error codes are logged with a message; any other code is not logged at
                    // all, and in both cases retResult stays "".
                    string errorCode = responseTable["errorCode"].ToString();

                    if (errorCode.Equals("20235"))//20235:appKey没有访问权限
                    {
                        LoggerAdapter.Error("RegCloudUserAndJoinOrg:20235:appKey没有访问权限");
                    }
                    if (errorCode.Equals("20001"))//20001:注册来源不存在
                    {
                        LoggerAdapter.Error("RegCloudUserAndJoinOrg:20001:注册来源不存在");
                    }
                    if (errorCode.Equals("20204"))//20204:企业不存在
                    {
                        LoggerAdapter.Error("RegCloudUserAndJoinOrg:20204:企业不存在");
                    }
                    if (errorCode.Equals("20216"))
                    {
                        LoggerAdapter.Error("RegCloudUserAndJoinOrg:20216:组织没有指定身份");
                    }
                    if (errorCode.Equals("20024"))
                    {
                        LoggerAdapter.Error("RegCloudUserAndJoinOrg:20024:参数中用户数量超过最大限制");
                    }
                }
                #endregion
                return retResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error("RegCloudUserAndJoinOrg:" + ex.Message, ex);
                return "";
            }
        }

        public string RegCloudUsersAndJoinOrg(string inviteUserName, bool isMobile, string identifys, string userNames, string orgId)
        {
            // The key and secret are decrypted on each call rather than cached.
            string appKey = CloudAppUtility.Decrypto(CSPConstant.AppKey);
            string appSecret = CloudAppUtility.Decrypto(CSPConstant.AppSecret);
            //添加到组织下载地址
            string url = CSPConstant.CSPDownLoadUrl;
            //发送手机/邮箱 的标识论证
            List<Tuple<string, bool, string>> identify_isMobile_UserNameList = new List<Tuple<string, bool, string>>();
            string[] identifyArray = identifys.Split(',');
            string[] userNameArray = userNames.Split(',');
            if (identifyArray.Length > 0 && userNameArray.Length > 0 && identifyArray.Length == userNameArray.Length)
            {
                for (int i = 0; i < userNameArray.Length; i++)
                {
                    identify_isMobile_UserNameList.Add(new Tuple<string, bool, string>(identifyArray[i], isMobile, userNameArray[i]));
                }
            }
            string result = RegCloudUserAndJoinOrg(appKey, appSecret, inviteUserName, identify_isMobile_UserNameList, orgId, url);
            return result;
        }
        #endregion

        #region 查询企业的合作伙伴信息
        /// <summary>
        /// 查询企业的合作伙伴信息
        /// </summary>
        /// <param name="token">令牌</param>
        /// <param name="productSn">序列号</param>
        /// <returns></returns>
        public string GetPartnerBySn(string token, string productSn)
        {
            // Returns "" when the call fails, the result flag is not true, value is null, or any
            // exception occurs.
            dynamic dynamicResult = null;
            string agentCode = "";
            try
            {
                CSPRequestContent content = new CSPRequestContent("getPartnerBySn");
                content.RequestType = HttpRequestTypeEnum.GET;
                content.RelativeUrl = "/api/v1/product/getPartnerBySn";
                // appKey is sent empty; only the access token and serial number identify the
                // request.
                content.UrlDataDic.Add("appKey", string.Empty);
                content.UrlDataDic.Add("access_token", token);
                content.UrlDataDic.Add("productSn", productSn);

                CSPRequest request = new CSPRequest(BizApiHelper.Url, content);
                CSPResponseContent result = request.ExecuteAndGetResponse();
                // The reply is read as a dynamic object, so a missing member throws at access time
                // and is caught below, leaving agentCode as "".
                dynamicResult = JSONParser.Dynamic(result.StrResult);
                if (dynamicResult.result == true)
                {
                    // Only value.code is kept, trimmed; a value object without code throws and is
                    // caught, so agentCode stays "".
                    if (dynamicResult.value != null)
                    {
                        //取agentCode
                        agentCode = dynamicResult.value.code.Trim();
                    }
                }
                else
                {
                    // A failed reply without an error object throws on this access, which the
                    // catch logs instead.
                    LoggerAdapter.Info("GetPartnerBySn获取内容:" + dynamicResult.error.msg);
                }
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message);
            }
            return agentCode;
        }
        #endregion

        #region 生成购买地址
        /// <summary>
        /// 生成验证参数
        /// </summary>
        /// <param name="challengeCodeSrc">原始随机字节</param>
        /// <param name="challengeCodeValue">加密后的验证码</param>
        private void BuildChallengeCode(out byte[] challengeCodeSrc, out string challengeCodeValue)
        {
            // The same 24 random bytes serve as the 3DES key for uid in GetBuyUrl and,
            // RSA-encrypted with the configured modulus, as the challenge code, so a holder of the
            // private key can recover the key and then decrypt uid.
            challengeCodeSrc = RandomBuilder.BuilderRandomBytes(24);
            byte[] encrypted = RSA.EncryptByPublicKey(challengeCodeSrc, Convert.FromBase64String(CSPConstant.RSA_M), Convert.FromBase64String("AQAB"));
            challengeCodeValue = Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// 生成购买地址
        /// </summary>
        /// <param name="orgId">组织id</param>
        /// <param name="token">用户访问token</param>
        /// <param name="sn">序列号</param>
        /// <param name="key">激活码</param>
        /// <returns></returns>
        public string GetBuyUrl(int typeID, string orgId, string token, string sn, string key)
        {
            // 获取agentCode
            var agentCode = GetPartnerBySn(token, sn);
            // The product id comes from the configuration section chosen by typeID.
            var productLine = CSPConfig.GetConfigValue(typeID, "ProductId");
            // The uid plaintext joins serial, key and organization with semicolons, e.g.
            // "SN1;K1;42".
            string uidRaw = string.Format("{0};{1};{2}", sn, key, orgId);

            // 获取验证参数
            byte[] challengeCodeOrigin = null;
            string challengeCodeCrypted = null;
            // A fresh challenge is made on each call, so the same inputs give a different uid and
            // challengeCode every time.
            this.BuildChallengeCode(out challengeCodeOrigin, out challengeCodeCrypted);

            // The uid is encrypted with the raw challenge bytes as key and then base64-encoded.
            string uid = Convert.ToBase64String(DES3.Encrypt(Encoding.UTF8.GetBytes(uidRaw), challengeCodeOrigin));

            // The logged text is built from the same values as the returned URL, so the log shows
            // exactly what the caller receives.
            LoggerAdapter.Info(string.Format("http://i.store-portal.example/store/index.html?productId={0}&orgId={1}&agentCode={2}&uid={3}&challengeCode={4}",
                productLine, orgId, agentCode,
                HttpUtility.UrlEncode(uid), HttpUtility.UrlEncode(challengeCodeCrypted)));

            // Only uid and challengeCode are URL-encoded, since base64 can contain '+', '/' and
            // '='; the other values are inserted as they are. If the partner lookup failed,
            // agentCode is an empty parameter.
            return string.Format("http://i.store-portal.example/store/index.html?productId={0}&orgId={1}&agentCode={2}&uid={3}&challengeCode={4}",
                productLine, orgId, agentCode,
                HttpUtility.UrlEncode(uid), HttpUtility.UrlEncode(challengeCodeCrypted));
        }
        #endregion

        #region 用户授权
        /// <summary>
        /// 用户授权
        /// </summary>
        /// <param name="token"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public SubAppDetailInfoDTO GetOrgSubAppDetailInfo(string token, string orgId)
        {
            // ret is returned on every path; after an exception it keeps whatever fields were set
            // before the failure, and the catch sets no error code.
            SubAppDetailInfoDTO ret = new SubAppDetailInfoDTO();
            try
            {
                // Only entries whose appId equals this configured id are copied into the result.
                string appID = CSPConstant.AppID;
                CSPRequestContent content = new CSPRequestContent("findOrgSubAppDetailInfoList");
                content.RequestType = HttpRequestTypeEnum.POST;
                content.RelativeUrl = "/special_api/v1/subscribe/findOrgSubAppDetailInfoList";
                content.UrlDataDic.Add("appKey", string.Empty);
                content.UrlDataDic.Add("appSecret", string.Empty);
                content.UrlDataDic.Add("orgIds", orgId);
                content.UrlDataDic.Add("appIds", appID);
                // Status and error fields are written through result, a ResultDTO-typed reference
                // to ret, so they land in the returned object.
                ResultDTO result = ret;
                // Unlike GetPartnerBySn, no base URL is passed to CSPRequest here.
                CSPRequest request = new CSPRequest(content);
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                // A reply without a "result" key throws here and is caught, leaving ret mostly
                // empty.
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    //赋值
                    var list = responseContent.HbResult["orgSubAppDetailInfoList"] as object[];
                    // If the list key is missing, the as-cast yields null and Length throws into
                    // the catch. An empty list sets error 5000 while IsSuccess stays true.
                    if (list.Length > 0)
                    {
                        foreach (var item in list)
                        {
                            Dictionary<string, object> dicItem = item as Dictionary<string, object>;
                            if (dicItem.ContainsKey("orgSubAppDetailInfo"))
                            {
                                var appInfo = dicItem["orgSubAppDetailInfo"] as object[];
                                // Each element is cast to a dictionary; every matching app
                                // overwrites the fields of ret, so with several organizations or
                                // matches the last one wins.
                                foreach (Dictionary<string, object> app in appInfo)
                                {
                                    if (appID == app["appId"].ToString())
                                    {
                                        ret.StartDate = app["startDate"].ToString();
                                        ret.EndDate = app["endDate"].ToString();
                                        ret.License = app["license"].ToString();
                                        ret.Status = app["status"].ToString();
                                        ret.Type = app["type"].ToString();
                                        ret.AuthenticationType = app["authenticationType"].ToString();
                                        ret.AppId = app["appId"].ToString();
                                        ret.AppName = app["appName"].ToString();
                                        // version is optional inside authItems, but a missing
                                        // authItems entry makes this null and ContainsKey throws
                                        // into the catch.
                                        var authItems = app["authItems"] as Dictionary<string, object>;
                                        if (authItems.ContainsKey("version"))
                                        {
                                            ret.Version = authItems["version"].ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        result.ErrCode = "5000";
                        result.ErrDesc = "服务器内部错误";
                    }
                }
                else
                {
                    // The server code is kept in ErrCode and mapped to a message; any unlisted
                    // code gets the generic internal-error text.
                    result.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "10001":
                            result.ErrDesc = "格式错误";
                            break;
                        case "10002":
                            result.ErrDesc = "最小长度错误";
                            break;
                        case "10003":
                            result.ErrDesc = "最大长度错误";
                            break;
                        case "10004":
                            result.ErrDesc = "非空参数为空的错误";
                            break;
                        case "10005":
                            result.ErrDesc = "JSON参数格式错误";
                            break;
                        case "10006":
                            result.ErrDesc = "APPKEY 错误";
                            break;
                        case "10007":
                            result.ErrDesc = "APPSECRET错误";
                            break;
                        case "25030":
                            result.ErrDesc = "组织认证信息无效";
                            break;
                        case "25031":
                            result.ErrDesc = "用户认证信息无效";
                            break;
                        default:
                            result.ErrDesc = "服务器内部错误";
                            break;
                    }
                    LoggerAdapter.Info("用户授权接口findOrgSubAppDetailInfoList获取内容:" + result.ErrCode + ":" + result.ErrDesc);
                }
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message);
            }
            return ret;
        }
        #endregion

        #region 产品激活
        /// <summary>
        /// 产品激活
        /// </summary>
        /// <param name="orgId">租户id</param>
        /// <returns></returns>
        public string Activate(int typeID, string orgId)
        {
            // No request is made; the configured base URL for typeID is joined with the activation
            // path and orgId is inserted as a query value.
            var activateUrl = CSPConfig.GetConfigValue(typeID, "Url");
            return string.Format(activateUrl + "/activeProductByActiveCode/start?orgId={0}", orgId);
        }

        public string GetBuyInfoUrl(int typeID, string orgId)
        {
            // Uses the same configured base URL as Activate but with the order-list path.
            var activateUrl = CSPConfig.GetConfigValue(typeID, "Url");
            return string.Format(activateUrl + "/orderInfo/orgOrderListInfo?orgId={0}", orgId);
        }
        #endregion

        #region 多应用下载地址支持
        /// <summary>
        /// Static, so one list is shared by all instances and built once for the process.
        /// </summary>
        private static List<Dictionary<string, string>> _apps;

        private static object _obj = new object();

        /// <summary>
        /// 获取所有支持的应用
        /// </summary>
        private List<Dictionary<string, string>> Apps
        {
            get
            {
                // Double-checked: the outer test skips the lock once the list exists, and the
                // inner test stops a second thread that waited on the lock from building it again.
                if (_apps == null)
                {
                    lock (_obj)
                    {
                        if (_apps == null)
                        {
                            // The list is filled before it is published, so a thread that sees it
                            // outside the lock never finds it empty.
                            List<Dictionary<string, string>> apps = new List<Dictionary<string, string>>();
                            Dictionary<string, string> item = new Dictionary<string, string>();
                            // The list holds a single entry, taken from configuration section 4
                            // only.
                            item.Add("AppId", CSPConfig.GetConfigValue(4, "AppId"));
                            item.Add("ProductId", CSPConfig.GetConfigValue(4, "ProductId"));
                            item.Add("AppType", "1");
                            apps.Add(item);
                            _apps = apps;
                        }
                    }
                }
                return _apps;
            }
        }

        /// <summary>
        /// 根据AppId获取产品线id
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public string GetProductIdByAppId(string appId)
        {
            // First throws InvalidOperationException when no entry has this AppId, and it reaches
            // the caller. String == compares by value, so passing the configured type-4 AppId
            // returns its ProductId.
            return Apps.First(o => o["AppId"] == appId)["ProductId"];
        }
        #endregion
    }
}
