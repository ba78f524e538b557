/*
 * Looks up, disables and deletes account books on a remote accounting service through CSPRequest
 * calls. getOrgBookID reads the organization's book list, and getToken exchanges an access token
 * for a token tied to one book. DisablePreAccount and DeletePreAccount each call both of these
 * before building their own request. They send the book token as a Bearer Authorization header and
 * the looked-up tenant id as the id query value. Exceptions are logged and turned into an error
 * result or a returned string rather than rethrown.
 */
using System;
using System.Text;
using UpgradeAccout;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        /// <summary>
        /// Fills one result from a single pass over the book list: svrCode and svrName come from
        /// the book flagged default, and RetResult comes from the tenant whose name equals
        /// AccountName. Example: books [A default, B named X] with AccountName X give svrCode = A's
        /// tenant id and RetResult = B's tenant id.
        /// </summary>
        public UploadResultDTO getOrgBookID(string orgAccount, string token, string enterpriseId, string AccountName)
        {
            CSPRequestContent requestContent = new CSPRequestContent("getOrgBookID");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/datatransfer/openAccess/userBook/getOrgBookList";
            //状态、解析类型固定值
            requestContent.HeadDataDic.Add("Content-Type", "application/json");
            // The domain and token go in headers and the enterprise id goes in the query string.
            requestContent.HeadDataDic.Add("app-code", "accounting");
            requestContent.HeadDataDic.Add("domain-name", orgAccount);
            requestContent.HeadDataDic.Add("token", token);
            requestContent.UrlDataDic.Add("enterpriseId", enterpriseId);
            UploadResultDTO result = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
            try
            {
                var responseContent = cspRequest.ExecuteAndGetResponse(false);
                var obj = JSONParser.Dynamic(responseContent.StrResult);
                if (obj != null)
                {
                    // The response is walked as an array of book objects.
                    foreach (var book in obj)
                    {
                        // The tenant member is turned into a string and parsed again so that its
                        // fields can be read as a dynamic object.
                        var tenant = JSONParser.Dynamic(book.tenant.ToString());
                        // If several books are flagged default, the last one wins.
                        if (book.isDefault == true)
                        {
                            result.svrCode = tenant.id.ToString();
                            result.svrName = tenant.code.ToString();
                        }
                        // If several tenants match, the last one wins. With no match, RetResult
                        // and IsSuccess keep the values the new UploadResultDTO gave them, even
                        // though svrCode may already be set.
                        if (tenant.name == AccountName)
                        {
                            result.RetResult = tenant.id.ToString();
                            result.IsSuccess = true;
                        }
                    }
                }
                else
                {
                    // A response that parses to null is reported as error 5000, not as an empty
                    // list.
                    result.IsSuccess = false;
                    result.ErrCode = "5000";
                    result.ErrDesc = "调用接口出错";
                    return result;
                }
                return result;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Returns the raw response body as the token, or an empty string after a logged exception.
        /// </summary>
        public string getToken(string orgAccount, string bookcode, string token)
        {
            CSPRequestContent requestContent = new CSPRequestContent("getToken");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/token";
            // Carries the current local time to the second, so two calls made within the same
            // second send the same value.
            requestContent.UrlDataDic.Add("_dc", DateTime.Now.ToString("yyyyMMddHHmmss"));
            requestContent.UrlDataDic.Add("domainName", orgAccount);
            requestContent.UrlDataDic.Add("accessToken", token);
            // Must run after RelativeUrl is set. For orgAccount "o1" and bookcode "b1" the path
            // becomes /accounting/o1/b1/token.
            requestContent.RelativeUrl = "/accounting/" + orgAccount + "/" + bookcode + requestContent.RelativeUrl;
            CSPRequest cspRequest = new CSPRequest(CSPConstant.AccountingUrl, requestContent);
            try
            {
                var responseContent = cspRequest.ExecuteAndGetResponse(false);
                return responseContent.StrResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return "";
            }
        }

        /// <summary>
        /// Status is passed unchanged as the disabled query value and defaults to "true". The
        /// caller's bookcode picks the token and the path, while bookId is sent as ACCOUNTBOOK.
        /// </summary>
        public string DisablePreAccount(string orgAccount, string bookcode, string bookId, string orgId, string accessToken, string AccountName, string Status = "true")
        {
            CSPRequestContent requestContent = new CSPRequestContent("DisablePreAccount");
            requestContent.RequestType = HttpRequestTypeEnum.PUT;
            requestContent.RelativeUrl = "/custom/accountBook/disabledStatus";

            // Only RetResult from this lookup is used here; its success flag is not checked.
            UploadResultDTO idres = getOrgBookID(orgAccount, accessToken, orgId, AccountName);
            string bookToken = getToken(orgAccount, bookcode, accessToken);
            // If getToken failed, this header becomes "Bearer " with nothing after it.
            string token = string.Format("Bearer {0}", bookToken);

            requestContent.HeadDataDic.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
            requestContent.HeadDataDic.Add("Accept", "application/javascript, application/json");
            requestContent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate, br");
            requestContent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
            requestContent.HeadDataDic.Add("Connection", "keep-alive");
            requestContent.HeadDataDic.Add("Content-Length", "0");
            requestContent.HeadDataDic.Add("Authorization", token);
            requestContent.HeadDataDic.Add("_dc", DateTime.Now.ToString("yyyyMMddHHmmss"));
            requestContent.UrlDataDic.Add("id", idres.RetResult);
            requestContent.UrlDataDic.Add("disabled", Status);
            requestContent.UrlDataDic.Add("ACCOUNTBOOK", bookId);

            requestContent.RelativeUrl = "/accounting/" + orgAccount + "/" + bookcode + requestContent.RelativeUrl;
            CSPRequest cspRequest = new CSPRequest(CSPConstant.AccountingUrl, requestContent);
            try
            {
                cspRequest.tag = true;
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(true);
                return responseContent.StrResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                // The exception message is returned in place of a response body, so callers get a
                // string either way.
                return ex.Message;
            }
        }

        /// <summary>
        /// Unlike DisablePreAccount, it replaces the caller's bookId and bookcode with the default
        /// book found by getOrgBookID.
        /// </summary>
        public string DeletePreAccount(string orgAccount, string bookcode, string bookId, string orgId, string accessToken, string AccountName)
        {
            CSPRequestContent requestContent = new CSPRequestContent("DeletePreAccount");
            requestContent.RequestType = HttpRequestTypeEnum.DELETE;
            requestContent.RelativeUrl = "/trans/accounting/accountBook";
            UploadResultDTO idres = getOrgBookID(orgAccount, accessToken, orgId, AccountName);
            // These must be overwritten before getToken runs so that the token, path and
            // ACCOUNTBOOK all refer to the default book. Example: default tenant id t9 with code
            // c9 gives ACCOUNTBOOK=t9 and the path
            // /accounting/{org}/c9/trans/accounting/accountBook.
            bookId = idres.svrCode;
            bookcode = idres.svrName;
            string bookToken = getToken(orgAccount, bookcode, accessToken);
            string token = string.Format("Bearer {0}", bookToken);

            requestContent.HeadDataDic.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
            requestContent.HeadDataDic.Add("Accept", "application/javascript, application/json");
            requestContent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate, br");
            requestContent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
            requestContent.HeadDataDic.Add("Connection", "keep-alive");
            requestContent.HeadDataDic.Add("Content-Length", "0");
            requestContent.HeadDataDic.Add("Authorization", token);
            requestContent.HeadDataDic.Add("_dc", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // The id still comes from the name match, which may be a different book from the
            // default one above.
            requestContent.UrlDataDic.Add("id", idres.RetResult);
            requestContent.UrlDataDic.Add("ACCOUNTBOOK", bookId);

            requestContent.RelativeUrl = "/accounting/" + orgAccount + "/" + bookcode + requestContent.RelativeUrl;
            CSPRequest cspRequest = new CSPRequest(CSPConstant.AccountingUrl, requestContent);
            try
            {
                cspRequest.tag = true;
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(true);
                return responseContent.StrResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                // As in DisablePreAccount, a failure comes back as the message text.
                return ex.Message;
            }
        }
    }
}
