/*
 * Wraps calls to a remote accounting service under /datatransfer/buildTenant that auto-match,
 * list, save, add and remove general ledger accounts for one tenant and book. Each method builds a
 * CSPRequestContent with the same header set (domain-name from orgAccount, book-id, token,
 * app-code "accounting"), sends it through a CSPRequest against CSPConstant.HkjDomain, and turns
 * the reply into a string or an UploadResultDTO. Exceptions raised while a request runs are
 * caught, logged in most paths, and handed back as text rather than rethrown. The methods share no
 * state, and nothing in the code requires them to be called in a particular order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    /// <summary>
    /// Instances hold no fields, so a single object can serve any number of tenants or books,
    /// because every call takes its own orgAccount, bookid and token.
    /// </summary>
    public class CodeContrast
    {
        /// <summary>
        /// 配平代码
        /// </summary>
        public static string MatchCode { get; set; }

        /// <summary>
        /// Each read builds a fresh HttpApiCaller aimed at CSPConstant.HkjDomain, so two reads
        /// never return the same client object.
        /// </summary>
        private static HttpApiCaller _httpCaller
        {
            get
            {
                HttpApiCaller client = new HttpApiCaller();
                client.ApiUrl = CSPConstant.HkjDomain;
                return client;
            }
        }

        /// <summary>
        /// 普通打平账户操作
        /// </summary>
        public UploadResultDTO autoMatchGlAccount(string orgAccount, string bookid, string token, string taskId)
        {
            // Requests a server-side automatic match of accounts for the task and reports the
            // outcome in an UploadResultDTO instead of a plain string.
            CSPRequestContent apiReq = new CSPRequestContent("autoMatchGlAccount");
            apiReq.RequestType = HttpRequestTypeEnum.POST;
            apiReq.RelativeUrl = "/datatransfer/buildTenant/autoMatchGlAccount";
            apiReq.HeadDataDic.Add("Content-Type", "application/json");
            apiReq.HeadDataDic.Add("app-code", "accounting");
            apiReq.HeadDataDic.Add("domain-name", orgAccount);
            apiReq.HeadDataDic.Add("book-id", bookid);
            apiReq.HeadDataDic.Add("token", token);
            // The taskId travels in the POST body here, while the GET methods below send it as a
            // URL parameter.
            apiReq.PostDataDic.Add("taskId", taskId);
            UploadResultDTO objRet = new UploadResultDTO();
            CSPRequest apiclient = new CSPRequest(CSPConstant.HkjDomain, apiReq);
            try
            {
                CSPResponseContent apiResp = apiclient.ExecuteAndGetResponse(false);

                // IsSuccess is set before msg and codeLevel are read, so a reply lacking either
                // value throws into the general catch below, which turns IsSuccess back to false.
                objRet.IsSuccess = true;
                objRet.RetResult = apiResp.HbResult["msg"].ToString();
                objRet.ErrCode = apiResp.HbResult["codeLevel"].ToString();
                return objRet;
            }
            catch (System.Net.WebException ex)
            {
                // The reported text starts as the exception message and is replaced by the
                // server's own msg when the error body supplies a non-empty one.
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(ex.Message);

                #region 获取详细错误信息
                string strData = string.Empty;
                // A WebException with no response, such as a timeout or a failed connection,
                // carries no body, so only the exception text is reported.
                if (ex.Response != null)
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            strData = reader.ReadToEnd();
                        }
                        // The error body is parsed as JSON; if it is not JSON or lacks msg, the
                        // WebException text is kept and the failure is still returned.
                        try
                        {
                            dynamic dyJson = JSONParser.Dynamic(strData);
                            // The builder is cleared only when msg is non-empty. For example, a
                            // body of {"msg":"book locked"} leaves "book locked", while an empty
                            // msg keeps the exception text and appends nothing.
                            if (dyJson.msg.ToString().Length > 0)
                                strBuilder.Clear();

                            strBuilder.Append(dyJson.msg);
                        }
                        catch (Exception) { }
                    }
                }
                #endregion
                // This path fills RetResult but leaves ErrCode and ErrDesc unset, so callers must
                // read RetResult for the reason on HTTP errors.
                LoggerAdapter.Error(strBuilder.ToString(), ex);
                objRet.IsSuccess = false;
                objRet.RetResult = strBuilder.ToString();
                return objRet;
            }
            catch (Exception ex)
            {
                // Any other failure, including a successful reply with missing fields, is reported
                // under ErrCode "5000" with the message in ErrDesc rather than RetResult.
                objRet.IsSuccess = false;
                objRet.ErrCode = "5000";
                objRet.ErrDesc = ex.Message;
                return objRet;
            }
        }

        /// <summary>
        /// 获取账户映射
        /// </summary>
        public string getDtGlAccountMap(string orgAccount, string bookid, string token, string taskId)
        {
            // Rows are built as tab-separated text with seven columns, and each row ends in a
            // newline.
            StringBuilder returnSb = new StringBuilder();
            CSPRequestContent apiReq = new CSPRequestContent("getDtGlAccountMap");
            apiReq.RequestType = HttpRequestTypeEnum.GET;
            apiReq.RelativeUrl = "/datatransfer/buildTenant/getDtGlAccountMap";
            apiReq.HeadDataDic.Add("Content-Type", "application/json");
            apiReq.HeadDataDic.Add("app-code", "accounting");
            apiReq.HeadDataDic.Add("domain-name", orgAccount);
            apiReq.HeadDataDic.Add("book-id", bookid);
            apiReq.HeadDataDic.Add("token", token);
            // GET requests carry the taskId in the query string.
            apiReq.UrlDataDic.Add("taskId", taskId);
            CSPRequest apiclient = new CSPRequest(CSPConstant.HkjDomain, apiReq);
            try
            {
                CSPResponseContent apiResp = apiclient.ExecuteAndGetResponse(false);
                // The body is iterated directly, so it must parse as a JSON array of account
                // objects. An empty array yields an empty string.
                dynamic jsonResult = JSONParser.Dynamic(apiResp.StrResult);

                // An item with id 7, no "1001", text "Cash", isinit "1", leaf "1", pno "" and
                // matchtext "Cash" becomes "7\t1001\tCash\t1\t1\t\tCash\n".
                foreach (var items in jsonResult)
                {
                    //账户ID
                    returnSb.Append(items.id + "\t");
                    //账户编码
                    returnSb.Append(items.no + "\t");
                    //账户名称
                    returnSb.Append(items.text + "\t");
                    //是否会计科目
                    returnSb.Append(items.isinit + "\t");
                    //末级科目
                    returnSb.Append(items.leaf + "\t");
                    //附加核算项ID
                    returnSb.Append(items.pno + "\t");
                    //附加核算项名称
                    returnSb.Append(items.matchtext + "\n");
                }

                return returnSb.ToString();
            }
            catch (Exception ex)
            {
                // On failure the caller receives the exception message in the same string that
                // normally carries rows.
                LoggerAdapter.Error(ex.Message, ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// 获取未映射账户
        /// </summary>
        public string getUnDtGlAccountMap(string orgAccount, string bookid, string token, string taskId)
        {
            // Same request shape as the mapping query, but each row has only two columns: the id
            // and unMatchText.
            StringBuilder returnSb = new StringBuilder();
            CSPRequestContent apiReq = new CSPRequestContent("getUnDtGlAccountMap");
            apiReq.RequestType = HttpRequestTypeEnum.GET;
            apiReq.RelativeUrl = "/datatransfer/buildTenant/getUnDtGlAccountMap";
            apiReq.HeadDataDic.Add("Content-Type", "application/json");
            apiReq.HeadDataDic.Add("app-code", "accounting");
            apiReq.HeadDataDic.Add("domain-name", orgAccount);
            apiReq.HeadDataDic.Add("book-id", bookid);
            apiReq.HeadDataDic.Add("token", token);
            apiReq.UrlDataDic.Add("taskId", taskId);
            CSPRequest apiclient = new CSPRequest(CSPConstant.HkjDomain, apiReq);
            try
            {
                CSPResponseContent apiResp = apiclient.ExecuteAndGetResponse(false);
                dynamic jsonResult = JSONParser.Dynamic(apiResp.StrResult);

                // One line per item in the form "id\tunMatchText\n", so three unmatched accounts
                // produce three lines.
                foreach (var items in jsonResult)
                {
                    //账户ID
                    returnSb.Append(items.id + "\t");
                    //账户名称
                    returnSb.Append(items.unMatchText + "\n");
                }

                return returnSb.ToString();
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// 保存账户映射
        /// </summary>
        public string saveAccountContrast(string orgAccount, string bookid, string token, string taskid, string AllMatchCode)
        {
            // AllMatchCode is posted as-is under the key saveDtGlAccountMap, while the taskId goes
            // in the URL.
            CSPRequestContent apiReq = new CSPRequestContent("saveDtGlAccountMap");
            apiReq.RequestType = HttpRequestTypeEnum.POST;
            apiReq.RelativeUrl = "/datatransfer/buildTenant/saveDtGlAccountMap";
            apiReq.HeadDataDic.Add("Content-Type", "application/json");
            apiReq.HeadDataDic.Add("app-code", "accounting");
            apiReq.HeadDataDic.Add("domain-name", orgAccount);
            apiReq.HeadDataDic.Add("book-id", bookid);
            apiReq.HeadDataDic.Add("token", token);
            apiReq.UrlDataDic.Add("taskId", taskid);
            apiReq.PostDataDic.Add("saveDtGlAccountMap", AllMatchCode);
            // The whole payload is written to the info log before the request is sent, and it is
            // logged even if the call later fails.
            LoggerAdapter.Info(AllMatchCode);
            UploadResultDTO objRet = new UploadResultDTO();
            CSPRequest apiclient = new CSPRequest(CSPConstant.HkjDomain, apiReq);
            try
            {
                CSPResponseContent apiResp = apiclient.ExecuteAndGetResponse(false);
                objRet.IsSuccess = true;
                // Only the server's successCount, as text, is returned to the caller. The DTO is
                // filled only to hold that value.
                objRet.RetResult = apiResp.HbResult["successCount"].ToString();
                LoggerAdapter.Info(objRet.RetResult);
                return objRet.RetResult;
            }
            catch (Exception ex)
            {
                // On failure the exception message is returned in place of the count.
                LoggerAdapter.Error(ex.Message, ex);
                objRet.IsSuccess = false;
                objRet.ErrCode = "5000";
                objRet.ErrDesc = ex.Message;
                return ex.Message;
            }
        }

        /// <summary>
        /// 保存新增账户
        /// </summary>
        public string glaccount(string orgAccount, string bookid, string token, string addAccount)
        {
            // Posts the caller-supplied addAccount string unchanged and returns the raw response
            // body on success.
            CSPRequestContent apiReq = new CSPRequestContent("glaccount");
            apiReq.RequestType = HttpRequestTypeEnum.POST;
            apiReq.RelativeUrl = "/datatransfer/buildTenant/glaccount";
            apiReq.HeadDataDic.Add("Content-Type", "application/json");
            apiReq.HeadDataDic.Add("app-code", "accounting");
            apiReq.HeadDataDic.Add("domain-name", orgAccount);
            apiReq.HeadDataDic.Add("book-id", bookid);
            apiReq.HeadDataDic.Add("token", token);
            apiReq.PostDataDic.Add("addAccount", addAccount);
            LoggerAdapter.Info(addAccount);
            CSPRequest apiclient = new CSPRequest(CSPConstant.HkjDomain, apiReq);
            try
            {
                CSPResponseContent apiResp = apiclient.ExecuteAndGetResponse(false);

                return apiResp.StrResult;
            }
            catch (System.Net.WebException ex)
            {
                // Uses the same error-body extraction as autoMatchGlAccount, but returns the
                // resulting text directly instead of wrapping it in a DTO.
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(ex.Message);

                #region 获取详细错误信息
                string strData = string.Empty;
                // Without an HTTP response body, the returned text is just the WebException
                // message.
                if (ex.Response != null)
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            strData = reader.ReadToEnd();
                        }
                        try
                        {
                            dynamic dyJson = JSONParser.Dynamic(strData);
                            if (dyJson.msg.ToString().Length > 0)
                                strBuilder.Clear();

                            strBuilder.Append(dyJson.msg);
                        }
                        catch (Exception) { }
                    }
                }
                #endregion
                LoggerAdapter.Error(strBuilder.ToString(), ex);
                return strBuilder.ToString();
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// 删除账户
        /// </summary>
        public string removeAccount(string orgAccount, string bookid, string token, string id)
        {
            // This is a POST, yet the account id is sent as a URL parameter and there is no body
            // data.
            CSPRequestContent apiReq = new CSPRequestContent("removeAccount");
            apiReq.RequestType = HttpRequestTypeEnum.POST;
            apiReq.RelativeUrl = "/datatransfer/buildTenant/removeAccount";
            apiReq.HeadDataDic.Add("Content-Type", "application/json");
            apiReq.HeadDataDic.Add("app-code", "accounting");
            apiReq.HeadDataDic.Add("domain-name", orgAccount);
            apiReq.HeadDataDic.Add("book-id", bookid);
            apiReq.HeadDataDic.Add("token", token);
            apiReq.UrlDataDic.Add("id", id);
            // The id is logged before sending, so removal attempts are recorded whether or not
            // they succeed.
            LoggerAdapter.Info(id);
            CSPRequest apiclient = new CSPRequest(CSPConstant.HkjDomain, apiReq);
            try
            {
                apiclient.ExecuteAndGetResponse(false);
                // An empty string signals success, and any failure path returns the error text
                // instead.
                return "";
            }
            catch (System.Net.WebException ex)
            {
                // Builds the error text the same way: the WebException message, replaced by a
                // non-empty msg from the JSON error body when one is present.
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(ex.Message);

                #region 获取详细错误信息
                string strData = string.Empty;
                if (ex.Response != null)
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            strData = reader.ReadToEnd();
                        }
                        // If the error body is not JSON or has no msg, the empty catch keeps the
                        // WebException message as the result.
                        try
                        {
                            dynamic dyJson = JSONParser.Dynamic(strData);
                            if (dyJson.msg.ToString().Length > 0)
                                strBuilder.Clear();

                            strBuilder.Append(dyJson.msg);
                        }
                        catch (Exception) { }
                    }
                }
                #endregion
                LoggerAdapter.Error(strBuilder.ToString(), ex);
                return strBuilder.ToString();
            }
            catch (Exception ex)
            {
                // Non-HTTP failures are logged and their message returned, matching the other
                // string-returning methods.
                LoggerAdapter.Error(ex.Message, ex);
                return ex.Message;
            }
        }

    }
}
