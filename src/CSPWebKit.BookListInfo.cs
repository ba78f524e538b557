/*
 * Fetches an organization's book list from the CSP service with a GET request and flattens each
 * entry's tenant data into comma-separated text. The request is built as a CSPRequestContent
 * holding header and query values, sent through CSPRequest, and its string result is parsed
 * dynamically. Any exception is logged and turns into an empty string.
 */
using System;
using System.Text;
using System.Web;
using UpgradeAccout.Base;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        public string getOrgBookListInfo(string orgAccount, string token, string enterpriseId, string bookId = "")
        {
            var result = new StringBuilder();
            CSPRequestContent content = new CSPRequestContent("getOrgBookListInfo");
            content.RequestType = HttpRequestTypeEnum.GET;
            content.RelativeUrl = "/datatransfer/openAccess/userBook/getOrgBookList";
            content.HeadDataDic.Add("Content-Type", "application/json");
            content.HeadDataDic.Add("app-code", "accounting");
            content.HeadDataDic.Add("domain-name", orgAccount);
            content.HeadDataDic.Add("token", token);
            // enterpriseId goes into the URL data, while orgAccount and token travel as headers.
            content.UrlDataDic.Add("enterpriseId", enterpriseId);

            var bookListResult = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, content);
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(false);
                var json = JSONParser.Dynamic(responseContent.StrResult);
                // A null parse result skips the loop and returns an empty string.
                if (json != null)
                {
                    // An empty array makes json[0] throw, so the catch block logs it and the
                    // method returns an empty string.
                    var firstBook = json[0];
                    var firstTenant = JSONParser.Dynamic(firstBook.tenant.ToString());
                    bookListResult.RetResult = firstTenant.id.ToString();
                    bookListResult.IsSuccess = true;
                    foreach (var item in json)
                    {
                        var tenant=JSONParser.Dynamic(item.tenant.ToString());
                        // Each entry adds one newline-terminated line of five fields in this
                        // order: id, code, name, enabledTimes, disabled.
                        result.Append(tenant.id.ToString() + "," + tenant.code.ToString() + "," + tenant.name.ToString() + "," + tenant.enabledTimes.ToString() + "," + tenant.disabled.ToString() + "\n");
                    }
                    return result.ToString();
                }
                // bookListResult is never returned, so these error fields are not visible to the
                // caller.
                bookListResult.IsSuccess = false;
                bookListResult.ErrCode = "5000";
                bookListResult.ErrDesc = "调用接口出错";
                return string.Empty;

            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                bookListResult.IsSuccess = false;
                bookListResult.ErrCode = "5000";
                bookListResult.ErrDesc = ex.Message;
                return string.Empty;
            }
        }
    }
}
