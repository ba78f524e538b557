using System;
using System.Text;
using UpgradeAccout;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        public UploadResultDTO getOrgBookID(string orgAccount, string token, string enterpriseId, string AccountName)
        {
            CSPRequestContent csprequestcontent = new CSPRequestContent("getOrgBookID");
            csprequestcontent.RequestType = HttpRequestTypeEnum.GET;
            csprequestcontent.RelativeUrl = "/datatransfer/openAccess/userBook/getOrgBookList";
            //状态、解析类型固定值
            csprequestcontent.HeadDataDic.Add("Content-Type", "application/json");
            csprequestcontent.HeadDataDic.Add("app-code", "accounting");
            csprequestcontent.HeadDataDic.Add("domain-name", orgAccount);
            csprequestcontent.HeadDataDic.Add("token", token);
            csprequestcontent.UrlDataDic.Add("enterpriseId", enterpriseId);
            UploadResultDTO upresult = new UploadResultDTO();
            CSPRequest csprequest = new CSPRequest(CSPConstant.HkjDomain, csprequestcontent);
            try
            {
                var cspresponsecontent = csprequest.ExecuteAndGetResponse(false);
                var obj = JSONParser.Dynamic(cspresponsecontent.StrResult);
                // A null parse result is the only case reported as an interface error. An empty
                // list returns IsSuccess unchanged and RetResult unset.
                if (obj != null)
                {
                    foreach (var bbb in obj)
                    {
                        // Each entry's tenant is converted back to text and parsed again. A
                        // missing tenant throws inside the loop and lands in the catch below.
                        var tenant = JSONParser.Dynamic(bbb.tenant.ToString());
                        // Only the entry flagged isDefault fills svrCode and svrName. If several
                        // are flagged, the last one wins; if none is, both stay unset.
                        if (bbb.isDefault == true)
                        {
                            upresult.svrCode = tenant.id.ToString();
                            upresult.svrName = tenant.code.ToString();
                        }
                        // Matching is an exact comparison with AccountName. When several tenants
                        // share the name, the last match sets RetResult.
                        if (tenant.name == AccountName)
                        {
                            upresult.RetResult = tenant.id.ToString();
                            upresult.IsSuccess = true;
                        }
                    }
                }
                else
                {
                    upresult.IsSuccess = false;
                    upresult.ErrCode = "5000";
                    upresult.ErrDesc = "调用接口出错";
                    return upresult;
                }
                return upresult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                upresult.IsSuccess = false;
                upresult.ErrCode = "5000";
                upresult.ErrDesc = ex.Message;
                return upresult;
            }
        }

        public string getToken(string orgAccount, string bookcode, string token)
        {
            CSPRequestContent csprequestcontent = new CSPRequestContent("getToken");
            csprequestcontent.RequestType = HttpRequestTypeEnum.GET;
            csprequestcontent.RelativeUrl = "/token";
            // _dc is the local time to the second, for example 20240105093015, so requests made in
            // different seconds have different URLs.
            csprequestcontent.UrlDataDic.Add("_dc", DateTime.Now.ToString("yyyyMMddHHmmss"));
            csprequestcontent.UrlDataDic.Add("domainName", orgAccount);
            csprequestcontent.UrlDataDic.Add("accessToken", token);
            // The path becomes "/accounting/{orgAccount}/{bookcode}/token". The relative URL is
            // set first and the prefix added here.
            csprequestcontent.RelativeUrl = "/accounting/" + orgAccount + "/" + bookcode + csprequestcontent.RelativeUrl;
            CSPRequest csprequest = new CSPRequest(CSPConstant.AccountingUrl, csprequestcontent);
            try
            {
                var cspresponsecontent = csprequest.ExecuteAndGetResponse(false);
                return cspresponsecontent.StrResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return "";
            }
        }

        /// <summary>
        /// Every call makes three requests: the book list, then a token, then the PUT. A failure in
        /// the first two is not reported and only shows up in the values sent.
        /// </summary>
        public string DisablePreAccount(string orgAccount, string bookcode, string bookId, string orgId, string accessToken, string AccountName, string Status = "true")
        {
            CSPRequestContent csprequestcontent = new CSPRequestContent("DisablePreAccount");
            csprequestcontent.RequestType = HttpRequestTypeEnum.PUT;
            csprequestcontent.RelativeUrl = "/custom/accountBook/disabledStatus";

            // RetResult is the id of the book whose tenant name equals AccountName. If no book
            // matches, it stays unset and that value goes out as the "id" parameter.
            UploadResultDTO idres = getOrgBookID(orgAccount, accessToken, orgId, AccountName);
            // getToken returns an empty string on failure, so the header becomes "Bearer " with
            // nothing after it and the PUT is still sent.
            string frothtoken = getToken(orgAccount, bookcode, accessToken);
            string token = string.Format("Bearer {0}", frothtoken);

            csprequestcontent.HeadDataDic.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
            csprequestcontent.HeadDataDic.Add("Accept", "application/javascript, application/json");
            csprequestcontent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate, br");
            csprequestcontent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
            csprequestcontent.HeadDataDic.Add("Connection", "keep-alive");
            csprequestcontent.HeadDataDic.Add("Content-Length", "0");
            csprequestcontent.HeadDataDic.Add("Authorization", token);
            csprequestcontent.HeadDataDic.Add("_dc", DateTime.Now.ToString("yyyyMMddHHmmss"));
            csprequestcontent.UrlDataDic.Add("id", idres.RetResult);
            csprequestcontent.UrlDataDic.Add("disabled", Status);
            csprequestcontent.UrlDataDic.Add("ACCOUNTBOOK", bookId);

            UploadResultDTO upresult = new UploadResultDTO();
            csprequestcontent.RelativeUrl = "/accounting/" + orgAccount + "/" + bookcode + csprequestcontent.RelativeUrl;
            CSPRequest csprequest = new CSPRequest(CSPConstant.AccountingUrl, csprequestcontent);
            try
            {
                // The disable and delete calls set tag and pass true to ExecuteAndGetResponse,
                // while the list and token lookups pass false.
                csprequest.tag = true;
                CSPResponseContent cspresponsecontent = csprequest.ExecuteAndGetResponse(true);
                return cspresponsecontent.StrResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                // The exception message is returned in place of the response body, so the caller
                // receives a string either way and has to tell the two apart.
                return ex.Message;
            }
        }

        public string DeletePreAccount(string orgAccount, string bookcode, string bookId, string orgId, string accessToken, string AccountName)
        {
            CSPRequestContent csprequestcontent = new CSPRequestContent("DeletePreAccount");
            csprequestcontent.RequestType = HttpRequestTypeEnum.DELETE;
            csprequestcontent.RelativeUrl = "/trans/accounting/accountBook";
            UploadResultDTO idres = getOrgBookID(orgAccount, accessToken, orgId, AccountName);
            // The caller's bookId and bookcode are replaced by the default book's tenant id and
            // code, so the token and the URL path both refer to the default book.
            bookId = idres.svrCode;
            bookcode = idres.svrName;
            // This must come after the reassignment above, because the token is requested for the
            // default book's code, not the one passed in.
            string frothtoken = getToken(orgAccount, bookcode, accessToken);
            string token = string.Format("Bearer {0}", frothtoken);

            csprequestcontent.HeadDataDic.Add("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
            csprequestcontent.HeadDataDic.Add("Accept", "application/javascript, application/json");
            csprequestcontent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate, br");
            csprequestcontent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
            csprequestcontent.HeadDataDic.Add("Connection", "keep-alive");
            csprequestcontent.HeadDataDic.Add("Content-Length", "0");
            csprequestcontent.HeadDataDic.Add("Authorization", token);
            csprequestcontent.HeadDataDic.Add("_dc", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // "id" is the book matching AccountName, while ACCOUNTBOOK is the default book. The
            // two differ unless the named book is itself the default.
            csprequestcontent.UrlDataDic.Add("id", idres.RetResult);
            csprequestcontent.UrlDataDic.Add("ACCOUNTBOOK", bookId);

            UploadResultDTO upresult = new UploadResultDTO();
            csprequestcontent.RelativeUrl = "/accounting/" + orgAccount + "/" + bookcode + csprequestcontent.RelativeUrl;
            CSPRequest csprequest = new CSPRequest(CSPConstant.AccountingUrl, csprequestcontent);
            try
            {
                csprequest.tag = true;
                CSPResponseContent cspresponsecontent = csprequest.ExecuteAndGetResponse(true);
                return cspresponsecontent.StrResult;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return ex.Message;
            }
        }
    }
}
