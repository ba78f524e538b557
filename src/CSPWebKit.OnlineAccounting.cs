/*
 * Wraps a set of remote HTTP calls that are all built the same way. A CSPRequestContent is filled
 * with the method, relative path, headers and body or query values, then handed to a CSPRequest
 * with a base address from CSPConstant and executed. The reply's HbResult dictionary is then read
 * field by field into a ResultDTO or UploadResultDTO. No state is shared between the methods, and
 * every value travels through parameters and the returned DTO. Failures come back inside the DTO,
 * not as exceptions: a blank required id gives ErrCode "4000" without any request, and an
 * exception while calling or reading the reply gives "5000" with the exception message.
 * CreateHkjDatabase reads a taskId and the new book's id out of its reply, and the task-based
 * methods take values of that kind as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        //保存账套余额和流水表
        public UploadResultDTO saveBalanceAndAcctgTrans(string taskId, string orgAccount, string bookid, string token)
        {
            // The tenant and book are identified only through the domain-name, book-id and token
            // headers; the JSON body carries nothing but the taskId.
            CSPRequestContent requestContent = new CSPRequestContent("saveBalanceAndAcctgTrans");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/datatransfer/buildTenant/saveBalanceAndAcctgTrans";
            requestContent.HeadDataDic.Add("Content-Type", "application/json");
            requestContent.HeadDataDic.Add("app-code", "accounting");
            requestContent.HeadDataDic.Add("domain-name", orgAccount);
            requestContent.HeadDataDic.Add("book-id", bookid);
            requestContent.HeadDataDic.Add("token", token);
            requestContent.PostDataDic.Add("taskId", taskId);

            UploadResultDTO retResultDTO = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(false);
                // The payload sits under "result" as a nested dictionary. If that value is not a
                // Dictionary<string, object>, the as-cast gives null, reading "status" throws, and
                // the catch below returns ErrCode "5000".
                Dictionary<string, object> dic = responseContent.HbResult["result"] as Dictionary<string, object>;//result为json的返回值
                // Success is a case-insensitive text match on "true", so a boolean true (ToString
                // gives "True") and the string "true" both count, while values such as "1" or
                // "yes" count as failure.
                retResultDTO.IsSuccess = dic["status"].ToString().ToLower().Equals("true");
                retResultDTO.RetResult = dic["data"].ToString();
                // errFilePath is optional. When it is present it goes into ErrDesc whatever status
                // says, so ErrDesc can be filled on a result whose IsSuccess is true.
                if (dic.ContainsKey("errFilePath"))
                {
                    retResultDTO.ErrDesc = dic["errFilePath"].ToString();
                }
                // This line runs after every completed call, success or not, and ErrCode is never
                // assigned on this path.
                LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                return retResultDTO;
            }
            catch (Exception ex)
            {
                // Sending errors and reading errors, such as a missing key or a failed cast, both
                // end here. RetResult holds the literal "Exception" only on this path.
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.RetResult = "Exception";
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        /// <summary>
        /// Asks the server to build a book from the caller's ready-made JSON. It returns the new
        /// book's id and code plus a taskId, or flags a duplicate.
        /// </summary>
        public UploadResultDTO CreateHkjDatabase(string orgAccount, string bookid, string token, string sJson)
        {
            UploadResultDTO retResultDTO = new UploadResultDTO();

            // Only orgAccount is checked up front; an empty or null value returns ErrCode "4000"
            // and no request is sent.
            if (string.IsNullOrEmpty(orgAccount))
            {
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "4000";
                retResultDTO.ErrDesc = "orgId为空";
                return retResultDTO;
            }

            // Unlike the other calls here, the body is a single "Json" field holding sJson
            // unchanged, and that text is written to the info log in full before sending.
            CSPRequestContent requestContent = new CSPRequestContent("build");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/datatransfer/buildTenant/build";
            requestContent.PostDataDic.Add("Json", sJson);
            LoggerAdapter.Info(sJson);
            requestContent.HeadDataDic.Add("app-code", "accounting");
            requestContent.HeadDataDic.Add("domain-name", orgAccount);
            requestContent.HeadDataDic.Add("book-id", bookid);
            requestContent.HeadDataDic.Add("token", token);

            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
            LoggerAdapter.Info(CSPConstant.HkjDomain);
            // ApiType is set to HKJCXB here. The other methods that use HkjDomain
            // (saveBalanceAndAcctgTrans, acctgTransProgress, GetisUpToHkj, QueryLatestResult)
            // leave ApiType untouched.
            cspRequest.ApiType = ApiType.HKJCXB;
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse("WebErr");
                // A reply carrying an "accountBook" object is read as a created book. Any other
                // reply is read as a refusal, using its code and msg.
                if (responseContent.HbResult.ContainsKey("accountBook"))
                {
                    Dictionary<string, object> dic = responseContent.HbResult["accountBook"] as Dictionary<string, object>;
                    // An empty id still fills the DTO but leaves IsSuccess false. For example,
                    // {"id":"","bookCode":"01"} gives IsSuccess false, accId "" and accCode "01".
                    if (dic["id"].ToString().Length == 0)
                    {
                        retResultDTO.IsSuccess = false;
                    }
                    else
                    {
                        retResultDTO.IsSuccess = true;
                    }
                    retResultDTO.accId = dic["id"].ToString();
                    retResultDTO.accCode = dic["bookCode"].ToString();
                    // taskId is read from the top level of the reply, not from accountBook. If it
                    // is missing, the lookup throws and the catch overwrites IsSuccess to false
                    // with ErrCode "5000", while accId and accCode stay as already set.
                    retResultDTO.taskId = responseContent.HbResult["taskId"].ToString();
                }
                else
                {
                    retResultDTO.IsSuccess = false;
                    // Only the server code "tenant.e6105" sets isExistSameAcc; every other code,
                    // including a missing or different one, leaves it false.
                    if (responseContent.HbResult["code"].ToString().Equals("tenant.e6105"))
                    {
                        retResultDTO.isExistSameAcc = true;
                    }
                    else
                    {
                        retResultDTO.isExistSameAcc = false;
                    }
                    // The server's code is used only for the flag above and is not copied into
                    // ErrCode, so ErrCode stays unassigned on this path. A reply lacking code or
                    // msg throws into the "5000" path.
                    retResultDTO.ErrDesc = responseContent.HbResult["msg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        //游客获取导入进度
        public UploadResultDTO acctgTransProgress(string taskId, string orgAccount, string bookid, string token)
        {
            // Polls a task's progress with a GET; the taskId goes into the query string through
            // UrlDataDic, while identity travels in the same headers as the save call.
            CSPRequestContent requestContent = new CSPRequestContent("acctgTransProgress");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/datatransfer/buildTenant/acctgTransProgress";
            requestContent.HeadDataDic.Add("Content-Type", "application/json");
            requestContent.HeadDataDic.Add("app-code", "accounting");
            requestContent.HeadDataDic.Add("domain-name", orgAccount);
            requestContent.HeadDataDic.Add("book-id", bookid);
            requestContent.HeadDataDic.Add("token", token);
            requestContent.UrlDataDic.Add("taskId", taskId);


            UploadResultDTO retResultDTO = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);

            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(false);
                // A reply containing statusCode is treated as a progress report; one without it is
                // read as an error using code and msg.
                if (responseContent.HbResult.Contains("statusCode"))
                {
                    // IsSuccess here mirrors the reply's status field, not task completion. The
                    // task state is returned as text in RetResult and the progress value as text
                    // in progress.
                    retResultDTO.IsSuccess = responseContent.HbResult["status"].ToString().ToLower().Equals("true");
                    retResultDTO.RetResult = responseContent.HbResult["statusCode"].ToString();//任务状态
                    retResultDTO.progress = responseContent.HbResult["progress"].ToString();//任务进度
                    // Field roles differ from saveBalanceAndAcctgTrans: data lands in ErrDesc and
                    // the error-file location lands in ErrCode, so readers of this DTO must use
                    // that mapping.
                    if (responseContent.HbResult.Contains("data"))
                    {
                        retResultDTO.ErrDesc = responseContent.HbResult["data"].ToString();
                    }
                    if (responseContent.HbResult.Contains("errFilePath"))
                    {
                        retResultDTO.ErrCode = responseContent.HbResult["errFilePath"].ToString();//错误文件下载地址
                    }
                }
                else
                {
                    retResultDTO.IsSuccess = false;
                    // Both code and msg must be present in an error reply; if either is missing,
                    // the lookup throws and the result becomes the "5000" DTO.
                    retResultDTO.ErrCode = responseContent.HbResult["code"].ToString();//错误码
                    retResultDTO.ErrDesc = responseContent.HbResult["msg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        //好会计判断该机构是否允许导入
        public UploadResultDTO GetisUpToHkj(string orgAccount, string token, string orgId)
        {
            // Asks whether an organisation may import. No book-id header is sent, and orgId
            // travels in the query string rather than a header.
            CSPRequestContent requestContent = new CSPRequestContent("GetisUpToHkj");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/datatransfer/hkjApp/checkUpgrade";
            requestContent.HeadDataDic.Add("Content-Type", "application/json");
            requestContent.HeadDataDic.Add("app-code", "accounting");
            requestContent.HeadDataDic.Add("domain-name", orgAccount);
            requestContent.HeadDataDic.Add("token", token);
            requestContent.UrlDataDic.Add("orgId", orgId);
            UploadResultDTO retResultDTO = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(false);
                // isAllowUpload is read only when success is true. On a false reply or any
                // exception it is forced to false, so a caller can gate on isAllowUpload alone.
                retResultDTO.IsSuccess = responseContent.HbResult["success"].ToString().ToLower().Equals("true");
                if (retResultDTO.IsSuccess)
                {
                    Dictionary<string, object> dic = responseContent.HbResult["orginfo"] as Dictionary<string, object>;
                    // Convert.ToBoolean accepts a bool or the strings "true"/"false" in any case,
                    // and gives false for null. A value such as "yes" throws FormatException, and
                    // the catch then reports "5000" with isAllowUpload false.
                    retResultDTO.isAllowUpload = Convert.ToBoolean(dic["isAllowUpload"]);
                }
                else
                {
                    retResultDTO.isAllowUpload = false;
                    retResultDTO.ErrCode = responseContent.HbResult["code"].ToString();
                    retResultDTO.ErrDesc = responseContent.HbResult["msg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.isAllowUpload = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        //CSP判断账套是否订购
        public ResultDTO GetOrgSubscribeHkjInfor(string orgId)
        {
            ResultDTO retResultDTO = new ResultDTO();

            // An empty or null orgId returns ErrCode "4000" with RetResult "" before any request
            // is built.
            if (string.IsNullOrEmpty(orgId))
            {
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "4000";
                retResultDTO.ErrDesc = "orgId为空";
                retResultDTO.RetResult = "";
                return retResultDTO;
            }

            CSPRequestContent requestContent = new CSPRequestContent("GetOrgSubscribeHkjInfor");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/api/v1/bss/searchOrders";
            // appKey and appSecret go out as empty strings. The query is a JSON string built by
            // concatenation, so orgId "A1" yields {"queryParams":{"appId":"…","orgId":"A1"}}, with
            // CSPConstant.AppID in place of the dots.
            requestContent.PostDataDic.Add("appKey", string.Empty);
            requestContent.PostDataDic.Add("appSecret", string.Empty);
            requestContent.PostDataDic.Add("param", "{\"queryParams\":{\"appId\":\"" + CSPConstant.AppID + "\",\"orgId\":\"" + orgId + "\"}}");

            // This call uses HkjUrl as its base address and the parameterless
            // ExecuteAndGetResponse overload, unlike the book-level calls that pass a bool.
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjUrl, requestContent);


            cspRequest.ApiType = ApiType.HKJ;
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse();
                retResultDTO.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                
                if (retResultDTO.IsSuccess)
                {
                    Dictionary<string, object> dic = responseContent.HbResult["value"] as Dictionary<string, object>;
                    // Without resultList, IsSuccess stays true while RetResult is left as the new
                    // DTO holds it.
                    if (dic.ContainsKey("resultList"))
                    {
                        object[] orders = dic["resultList"] as object[];
                        // Each order and item must be a Dictionary<string, object>; otherwise the
                        // foreach cast throws InvalidCastException and the method returns the
                        // "5000" result.
                        foreach (Dictionary<string, object> order in orders)
                        {
                            // Only the first order that has an "items" key is examined, because
                            // the break after its item loop leaves the outer loop; later orders
                            // are never read.
                            if (order.ContainsKey("items"))
                            {
                                object[] items = order["items"] as object[];
                                foreach (Dictionary<string, object> item in items)
                                {
                                    // Every item with a productId overwrites RetResult, so the
                                    // last such item decides. For example, items [ProductID, some
                                    // other id] end as "Other", and [other, ProductID] end as
                                    // "CXB".
                                    if (item.ContainsKey("productId"))
                                    {
                                        if (item["productId"].ToString().Equals(CSPConstant.ProductID))//产品id判断
                                        {
                                            // ProductID maps to "CXB", ZybProductID to "ZYB" and
                                            // any other product to "Other"; items without
                                            // productId leave the previous value in place.
                                            retResultDTO.RetResult = "CXB";

                                        }
                                        else if (item["productId"].ToString().Equals(CSPConstant.ZybProductID))
                                        {
                                            retResultDTO.RetResult = "ZYB";
                                        }
                                        else
                                        {
                                            retResultDTO.RetResult = "Other";
                                        }
                                        
                                    }
                                }
                                LoggerAdapter.Error("订阅结果==>" + retResultDTO.RetResult);
                                break;
                            }
                        }
                    }

                }
                else
                {
                    Dictionary<string, object> dic = responseContent.HbResult["value"] as Dictionary<string, object>;
                    // On failure the code comes from value.code and gets a fixed description: 1001
                    // parameter validation error, 1002 invalid appKey, 1003 server error, and a
                    // generic error text for anything else.
                    retResultDTO.ErrCode = dic["code"].ToString();
                    switch (retResultDTO.ErrCode)
                    {
                        case "1001":
                            retResultDTO.ErrDesc = "参数校验错误";
                            break;
                        case "1002":
                            retResultDTO.ErrDesc = "无效的appKey";
                            break;
                        case "1003":
                            retResultDTO.ErrDesc = "服务器错误";
                            break;
                        default:
                            retResultDTO.ErrDesc = "错误";
                            break;
                    }
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        //CSP订阅通过接口
        public ResultDTO UpDogInforToCloud(string dogId, string mobile, string partnerCode)
        {
            ResultDTO retResultDTO = new ResultDTO();

            // An empty or null dogId returns ErrCode "4000" before any request; mobile and
            // partnerCode are not checked.
            if (string.IsNullOrEmpty(dogId))
            {
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "4000";
                retResultDTO.ErrDesc = "orgId为空";
                retResultDTO.RetResult = "";
                return retResultDTO;
            }

            CSPRequestContent requestContent = new CSPRequestContent("UpDogInforToCloud");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/api/v1/partner/addBusiness";
            requestContent.PostDataDic.Add("appKey", string.Empty);
            // dogId, mobile and AppID are inserted without quotes, while partnerCode and the
            // activity name are quoted. For example, dogId 123 and mobile 456 give
            // {"name":123,"mobile":456,…}, so the first three must already be valid JSON literals.
            requestContent.PostDataDic.Add("req", "{\"name\":" + dogId + ",\"mobile\":" + mobile + ",\"appId\":" + CSPConstant.AppID + ",\"partnerCode\":\"" + partnerCode + "\",\"activityName\":\"T3升级\"}");
            // This call is sent to PartnerUrl, a base address no other method here uses.
            CSPRequest cspRequest = new CSPRequest(CSPConstant.PartnerUrl, requestContent);
            LoggerAdapter.Info(CSPConstant.PartnerUrl);
            cspRequest.ApiType = ApiType.HKJ;  
            
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse();
                
                retResultDTO.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                
                if (retResultDTO.IsSuccess)
                {
                    // Even on a successful reply the error object is inspected. If it carries a
                    // code, that code goes to ErrCode and its msg to RetResult, not to ErrDesc.
                    Dictionary<string, object> error = responseContent.HbResult["error"] as Dictionary<string, object>;
                    if (error.ContainsKey("code"))
                    {
                        retResultDTO.ErrCode = error["code"].ToString();
                        retResultDTO.RetResult = error["msg"].ToString();
                        LoggerAdapter.Error("订阅结果==>" + retResultDTO.RetResult);
                    }
                }
                else
                {
                    Dictionary<string, object> dic = responseContent.HbResult["error"] as Dictionary<string, object>;
                    // On failure, code and msg come from the reply's error object and fill ErrCode
                    // and ErrDesc.
                    retResultDTO.ErrCode = dic["code"].ToString();
                    retResultDTO.ErrDesc = dic["msg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }
        //云平台返回授权服务器
        public UploadResultDTO GetSvrName(string dogid, string token)
        {
            // Everything goes in the query string: an empty appKey, the access token and the
            // product serial passed as dogid, sent as a GET to GetSvrUrl.
            CSPRequestContent requestContent = new CSPRequestContent("GetSvrName");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/api/v1/product/getPartnerBySn";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("access_token",token);
            requestContent.UrlDataDic.Add("productSn", dogid);
            UploadResultDTO retResultDTO = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.GetSvrUrl, requestContent);
            LoggerAdapter.Info(CSPConstant.GetSvrUrl);
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse();
                retResultDTO.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");

                if (retResultDTO.IsSuccess)
                {
                    Dictionary<string, object> dic = responseContent.HbResult["value"] as Dictionary<string, object>;
                    // On success the partner's fullName and code come back in svrName and svrCode;
                    // QueryLatestResult reuses these same DTO fields for task status instead.
                    retResultDTO.svrName = dic["fullName"].ToString();
                    retResultDTO.svrCode = dic["code"].ToString();
                }
                else
                {
                    // Failure details come from the error object, as in UpDogInforToCloud, not
                    // from value as in GetOrgSubscribeHkjInfor.
                    Dictionary<string, object> dic = responseContent.HbResult["error"] as Dictionary<string, object>;
                    retResultDTO.ErrCode = dic["code"].ToString();
                    retResultDTO.ErrDesc = dic["msg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.isAllowUpload = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }
        //启用新版本好会计
        public ResultDTO UpgradeNewHkj(string orgId, string token)
        {
            ResultDTO retResultDTO = new ResultDTO();

            // An empty or null orgId returns ErrCode "4000" with RetResult "" and sends nothing.
            if (string.IsNullOrEmpty(orgId))
            {
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "4000";
                retResultDTO.ErrDesc = "orgId为空";
                retResultDTO.RetResult = "";
                return retResultDTO;
            }

            CSPRequestContent requestContent = new CSPRequestContent("UpgradeNewHkj");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            // Form fields carry the token as accessToken together with orgId; NewHkjUril is the
            // base address shared with HkjChangeTokenOrg.
            requestContent.RelativeUrl = "/hkjApp/upgradeNewHkj";
            requestContent.PostDataDic.Add("appKey", string.Empty);
            requestContent.PostDataDic.Add("appSecret", string.Empty);
            requestContent.PostDataDic.Add("accessToken", token);
            requestContent.PostDataDic.Add("orgId", orgId);
            CSPRequest cspRequest = new CSPRequest(CSPConstant.NewHkjUril, requestContent);
            LoggerAdapter.Info(CSPConstant.NewHkjUril);
            cspRequest.ApiType = ApiType.HKJ;
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse();
                retResultDTO.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");

                if (retResultDTO.IsSuccess)
                {
                    // A successful reply without addNewHkj leaves RetResult unset; when the key is
                    // present, its value is returned as text.
                    if (responseContent.HbResult.ContainsKey("addNewHkj"))
                    {
                        retResultDTO.RetResult = responseContent.HbResult["addNewHkj"].ToString();
                        LoggerAdapter.Error("订阅结果==>启用新版好会计 " + retResultDTO.RetResult);
                    }
                    

                }
                else
                {
                    // Failure text comes from a top-level errMsg, not from an error object, and
                    // ErrCode is not filled on this path.
                    retResultDTO.ErrDesc = responseContent.HbResult["errMsg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        //cspx获取临时code
        public UploadResultDTO GetAuthentication_code(string token)
        {
            // Sends a GET to CSPUrl with only the access token in the query string, and expects a
            // short-lived auth_code back.
            CSPRequestContent requestContent = new CSPRequestContent("authentication_code");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/api/v1/authentication_code";
            requestContent.UrlDataDic.Add("access_token", token);
            UploadResultDTO retResultDTO = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.CSPUrl, requestContent);
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(false);
                
                // IsSuccess and RetResult are reset before the reply is inspected. A reply without
                // result, or with any value other than "true", therefore yields no code and no
                // error text, and nothing is logged.
                retResultDTO.IsSuccess = false;
                retResultDTO.RetResult = "";
                
                if (responseContent.HbResult.Contains("result"))
                {
                    if (responseContent.HbResult["result"].ToString().ToLower().Equals("true"))
                    {
                        retResultDTO.IsSuccess = true;
                         // auth_code sits at the top level beside result. If it is missing while
                         // result is true, the lookup throws and the catch turns IsSuccess back to
                         // false with ErrCode "5000".
                         retResultDTO.RetResult = responseContent.HbResult["auth_code"].ToString();
                    }
                }

                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }
        //游客用道加密狗登陆
        public void ExperienceHkj(string code, string userId, string orgId)
        {
            // The callback is built with its own query first and then URL-encoded as a whole, so
            // its ? and & travel inside one callback parameter. For example,
            // "?orgId=1&appName=accounting" becomes "%3forgId%3d1%26appName%3daccounting".
            string callbackUrl = CSPConstant.LoginHjkCallBackUrl + "?orgId=" + orgId + "&appName=accounting";
            callbackUrl = System.Web.HttpUtility.UrlEncode(callbackUrl);
            // code and userId are appended without encoding. Process.Start then opens the address
            // with the system's handler for URLs, and any exception it raises reaches the caller
            // because there is no try here.
            string loginUrl = CSPConstant.LoginHkjUrl + "?code=" + code + "&callback=" + callbackUrl + "&uid=" + userId;
            System.Diagnostics.Process.Start(loginUrl);
        }

        //绑定token,orgId
        public ResultDTO HkjChangeTokenOrg(string orgId,string token)
        {
            ResultDTO retResultDTO = new ResultDTO();

            if (string.IsNullOrEmpty(orgId))
            {
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "4000";
                retResultDTO.ErrDesc = "orgId为空";
                retResultDTO.RetResult = "";
                return retResultDTO;
            }

            // Request shape and reply handling match UpgradeNewHkj; only the relative path
            // differs, and a successful reply is likewise read for addNewHkj.
            CSPRequestContent requestContent = new CSPRequestContent("HkjChangeTokenOrg");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/hkjApp/changeTokenOrg";
            requestContent.PostDataDic.Add("appKey", string.Empty);
            requestContent.PostDataDic.Add("appSecret", string.Empty);
            requestContent.PostDataDic.Add("accessToken", token);
            requestContent.PostDataDic.Add("orgId", orgId);
            CSPRequest cspRequest = new CSPRequest(CSPConstant.NewHkjUril, requestContent);
            LoggerAdapter.Info(CSPConstant.NewHkjUril);
            cspRequest.ApiType = ApiType.HKJ;
            try
            {
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse();
                retResultDTO.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");

                if (retResultDTO.IsSuccess)
                {
                    if (responseContent.HbResult.ContainsKey("addNewHkj"))
                    {
                        retResultDTO.RetResult = responseContent.HbResult["addNewHkj"].ToString();
                        LoggerAdapter.Error("订阅结果==>绑定token " + retResultDTO.RetResult);
                    }


                }
                else
                {
                    // As in UpgradeNewHkj, failure text comes from errMsg and ErrCode stays
                    // unassigned.
                    retResultDTO.ErrDesc = responseContent.HbResult["errMsg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;
            }
        }

        //6询问接口
        public UploadResultDTO QueryLatestResult(string taskId, string orgAccount, string bookId, string token)
        {
            // Asks for the latest state of a task with a GET. Besides the identity headers it
            // sends explicit Accept, Accept-Encoding and Accept-Language headers, with book-id
            // added last.
            CSPRequestContent requestContent = new CSPRequestContent("queryLatestResult");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/datatransfer/queryLatestResult";
            requestContent.HeadDataDic.Add("Content-Type", "application/json");
            requestContent.HeadDataDic.Add("app-code", "accounting");
            requestContent.HeadDataDic.Add("domain-name", orgAccount);
            requestContent.HeadDataDic.Add("token", token);
            requestContent.HeadDataDic.Add("Accept", "*/*");
            requestContent.HeadDataDic.Add("Accept-Encoding", "gzip, deflate");
            requestContent.HeadDataDic.Add("Accept-Language", "zh-CN,zh;q=0.9");
            requestContent.HeadDataDic.Add("book-id", bookId);
            requestContent.UrlDataDic.Add("taskId", taskId);
            UploadResultDTO retResultDTO = new UploadResultDTO();
            CSPRequest cspRequest = new CSPRequest(CSPConstant.HkjDomain, requestContent);
            LoggerAdapter.Info(CSPConstant.HkjDomain);
            try
            {
                // tag is switched on and the bool overload receives true; no other method here
                // does either. Both happen inside the try, so a failure is reported like any
                // other.
                cspRequest.tag = true;
                CSPResponseContent responseContent = cspRequest.ExecuteAndGetResponse(true);
                // A reply containing taskStatus is a status report, and its fields are spread over
                // DTO fields with other names: currentStepNo to RetResult, tenantId to taskId,
                // taskStatus to svrCode and taskResult to svrName.
                if (responseContent.HbResult.Contains("taskStatus"))
                {
                    // IsSuccess true only means a status report arrived; whether the task itself
                    // finished well has to be read from svrCode and svrName.
                    retResultDTO.IsSuccess = true;
                    retResultDTO.RetResult = responseContent.HbResult["currentStepNo"].ToString();
                    retResultDTO.taskId = responseContent.HbResult["tenantId"].ToString();
                    retResultDTO.svrCode = responseContent.HbResult["taskStatus"].ToString();
                    retResultDTO.svrName = responseContent.HbResult["taskResult"].ToString();
                }
                else
                {
                    retResultDTO.IsSuccess = false;
                    // Without taskStatus the reply must carry code and msg; if either is missing,
                    // the lookup throws and the catch returns ErrCode "5000".
                    retResultDTO.ErrCode = responseContent.HbResult["code"].ToString();//错误码
                    retResultDTO.ErrDesc = responseContent.HbResult["msg"].ToString();
                    LoggerAdapter.Error(retResultDTO.ErrCode + "==>" + retResultDTO.ErrDesc);
                }
                return retResultDTO;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);//添加异常处理
                retResultDTO.IsSuccess = false;
                retResultDTO.ErrCode = "5000";
                retResultDTO.ErrDesc = ex.Message;//添加异常信息
                return retResultDTO;

            }
        }

    }
}
