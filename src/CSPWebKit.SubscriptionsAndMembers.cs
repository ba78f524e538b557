/*
 * Wraps calls to a remote platform's organization, subscription and trial endpoints and turns each
 * response into a ResultDTO or a plain string. Each method fills a CSPRequestContent with an
 * endpoint name, an HTTP verb, a relative URL and parameters in UrlDataDic or PostDataDic, then
 * wraps it in a CSPRequest and executes it. The ResultDTO methods read HbResult["result"] as a
 * case-insensitive "true" and, on failure, map the server's error code to a Chinese description
 * and log it. Trial and status calls use PelvovoUrl and nest their errors differently. The
 * organizationUser variants parse raw text with CloudAppUtility.Deserialize instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;


using UpgradeAccout.Base;
using UpgradeAccout.DTO;
namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        /// <summary>
        /// Looks up the external record for one organization and returns its
        /// tplusEnterpriseUniqueCode in RetResult. A successful call with no matching data still
        /// has IsSuccess true, with RetResult set to an empty string.
        /// </summary>
        public ResultDTO GetCloudOrgUniqueCode(string accessToken, string orgId)
        {
            ResultDTO result = new ResultDTO();
            // Validation happens before any request is built, so an empty or null orgId returns
            // ErrCode "4000" without contacting the server.
            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            CSPRequestContent content = new CSPRequestContent("GetCloudOrgUniqueCode");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/special_api/v1/orgExternal/findOrgExternalList";

            content.UrlDataDic.Add("appKey",string.Empty);
            content.UrlDataDic.Add("appSecret",string.Empty);
            // The single orgId goes in as the whole orgIdList value, so the response list is
            // expected to hold at most the entry for that one organization.
            content.UrlDataDic.Add("orgIdList",orgId);
            
            CSPRequest request = new CSPRequest(content);
            // The try block covers both the network call and the response parsing. A missing key,
            // a failed cast or a transport error therefore ends in the catch block with ErrCode
            // "5000", not in an unhandled exception.
            try
        	{
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                // The value is stringified and lower-cased before the comparison, so "True" and
                // "true" both count as success. Any other value, such as "false", takes the
                // error-code branch.
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // If orgExternalList is absent or is not an array, the "as" cast yields null
                    // and the Length access throws. The catch block turns that into ErrCode
                    // "5000".
                    object[] orgExternalList = responseContent.HbResult["orgExternalList"] as object[];
                    if (orgExternalList.Length == 0)
                    {
                        result.RetResult = "";
                        return result;
                    }

                    // Only the first list entry is read. Any further entries are ignored.
                    Dictionary<string, object> external = orgExternalList[0] as Dictionary<string, object>;
                    // The variable is reused: the list entry is replaced by its nested "external"
                    // dictionary, or by null when that key is missing or is not a dictionary.
                    external = external.ContainsKey("external") ? external["external"] as Dictionary<string, object> : null;
                    // Both the missing-"external" case and the missing-code case return success
                    // with an empty RetResult. Callers must test RetResult to tell "no code
                    // recorded" from a real code.
                    if (external == null || !external.ContainsKey("tplusEnterpriseUniqueCode"))
                    {
                        result.RetResult = "";
                        return result;
                    }

                    result.RetResult = external["tplusEnterpriseUniqueCode"].ToString();
                }
                else
                {
                    // From here on, ErrCode keeps the server's own code even when the switch below
                    // has no specific text for it.
                    result.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    // Codes not listed fall to a generic description, but the original code string
                    // is preserved. For example, "99999" gives ErrCode "99999" with ErrDesc "错误".
                    switch (result.ErrCode)
                    {
                        case "10001":
                            result.ErrDesc = "参数格式错误";
                            break;
                        case "10004":
                            result.ErrDesc = "填入参数为空";
                            break;
                        case "10006":
                            result.ErrDesc = "appKey错误";
                            break;
                        case "10007":
                            result.ErrDesc = "appSecret错误";
                            break;
                        case "20306":
                            result.ErrDesc = "应用不存在";
                            break;
                        default:
                            result.ErrDesc = "错误";
                            break;
                    }
                    
                    // The log line joins code and description with "==>". For example, code 10006
                    // logs "10006==>appKey错误".
                    LoggerAdapter.Error(result.ErrCode+ "==>" + result.ErrDesc);
                }

                return result;
        	}
	        catch (Exception e)
        	{
                LoggerAdapter.Error(e.Message,e);
                result.IsSuccess = false;
                // "5000" marks a local exception and "4000" marks local validation; other codes
                // come from the server.
                result.ErrCode = "5000";
                result.ErrDesc = e.Message;
                return result;
	        }
        }

        /// <summary>
        /// 套餐式订阅T6
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public ResultDTO SetOrgSubscribeT6(string accessToken, string orgId)
        {
            // Subscribes the organization to the unlimited-app plan. Success only sets IsSuccess
            // and leaves RetResult untouched.
            ResultDTO result = new ResultDTO();
            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            // Unlike the lookup, this call sends the caller's access token and wraps orgId in a
            // JSON-formatted "param" value.
            CSPRequestContent content = new CSPRequestContent("OrgSubUnlimitedApp");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/api/v1/subscribe/orgSubUnlimitedApp";

            content.UrlDataDic.Add("appKey",string.Empty);
            content.UrlDataDic.Add("appSecret",string.Empty);
            content.UrlDataDic.Add("access_token", accessToken);
            // The JSON is built by string concatenation. For example, orgId "abc" becomes
            // {"orgId":"abc"}.
            content.UrlDataDic.Add("param", "{\"orgId\":\"" + orgId + "\"}");
            
            CSPRequest request = new CSPRequest(content);
            try
        	{
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                // There is nothing to read on success; IsSuccess being true is the whole result.
                if (result.IsSuccess)
                {
                }
                else
                {
                    result.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    // This endpoint's table adds 20204, 20123, 20415 and 50000 to the codes
                    // handled by the lookup, and does not list 10007.
                    switch (result.ErrCode)
                    {
                        case "10001":
                            result.ErrDesc = "参数格式错误";
                            break;
                        case "10004":
                            result.ErrDesc = "填入参数为空";
                            break;
                        case "10006":
                            result.ErrDesc = "appKey错误";
                            break;
                        case "20204":
                            result.ErrDesc = "企业id不存在";
                            break;
                        case "20306":
                            result.ErrDesc = "应用不存在";
                            break;
                        case "20123":
                            result.ErrDesc = "用户不在组织的企业身份中";
                            break;
                        case "20415":
                            result.ErrDesc = "订阅已存在";
                            break;
                        case "50000":
                            result.ErrDesc = "服务器内部异常";
                            break;
                        default:
                            result.ErrDesc = "错误";
                            break;
                    }
                    
                    LoggerAdapter.Error(result.ErrCode+ "==>" + result.ErrDesc);
                }

                return result;
        	}
	        catch (Exception e)
        	{
                LoggerAdapter.Error(e.Message,e);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = e.Message;
                return result;
	        }
        }

        /// <summary>
        /// 取消订阅T6   
        /// </summary>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public ResultDTO UnsetOrgSubscribeT6(string orgId)
        {
            // Cancels the organization's subscription with only orgId as the business parameter;
            // no access token is sent. It follows the same validation, error mapping and exception
            // handling as the subscribe call.
            ResultDTO result = new ResultDTO();
            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            CSPRequestContent content = new CSPRequestContent("CancelOrgSubscribedAppSpec");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/special_api/v1/subscribe/cancelOrgSubscribedAppSpec";

            content.UrlDataDic.Add("appKey",string.Empty);
            content.UrlDataDic.Add("appSecret",string.Empty);
            // Here orgId is a plain parameter, not the JSON "param" wrapper used by the subscribe
            // call.
            content.UrlDataDic.Add("orgId", orgId);

            CSPRequest request = new CSPRequest(content);
            try
        	{
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                }
                else
                {
                    result.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    // The code table is identical to the subscribe call's, including the 20415
                    // text.
                    switch (result.ErrCode)
                    {
                        case "10001":
                            result.ErrDesc = "参数格式错误";
                            break;
                        case "10004":
                            result.ErrDesc = "填入参数为空";
                            break;
                        case "10006":
                            result.ErrDesc = "appKey错误";
                            break;
                        case "20204":
                            result.ErrDesc = "企业id不存在";
                            break;
                        case "20306":
                            result.ErrDesc = "应用不存在";
                            break;
                        case "20123":
                            result.ErrDesc = "用户不在组织的企业身份中";
                            break;
                        case "20415":
                            result.ErrDesc = "订阅已存在";
                            break;
                        case "50000":
                            result.ErrDesc = "服务器内部异常";
                            break;
                        default:
                            result.ErrDesc = "错误";
                            break;
                    }
                    
                    LoggerAdapter.Error(result.ErrCode+ "==>" + result.ErrDesc);
                }

                return result;
        	}
	        catch (Exception e)
        	{
                LoggerAdapter.Error(e.Message,e);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = e.Message;
                return result;
	        }
        }

        /// <summary>
        /// 是否已订阅T6
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public ResultDTO GetOrgIsSubscribeT6(string accessToken, string orgId)
        {
            // Reports whether the configured app is actively subscribed: RetResult is set to
            // "true" only when a matching entry has status "1", and is otherwise left unset. There
            // is no orgId check here, and the request is built inside the try block.
            ResultDTO result = new ResultDTO();

            try
            {
                CSPRequestContent content = new CSPRequestContent("getOrgSubAppDetailInfo");
                // This is the only ResultDTO method in the file that issues a GET.
                content.RequestType = HttpRequestTypeEnum.GET;
                content.RelativeUrl = "/api/v1/subscribe/getOrgSubAppDetailInfo";

                content.UrlDataDic.Add("appKey", string.Empty);
                content.UrlDataDic.Add("access_token", accessToken);
                content.UrlDataDic.Add("orgId", orgId);
                CSPRequest request = new CSPRequest(content);
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // The detail info is stringified and re-parsed with JSONParser.Dynamic, so
                    // appId and status are read as dynamic members. If a member is missing, the
                    // failure happens at runtime and is handled by the catch block below.
                    dynamic objects = JSONParser.Dynamic(responseContent.HbResult["orgSubAppDetailInfo"].ToString());

                    // The loop stops at the first entry whose appId equals CSPConstant.AppID and
                    // whose status is "1". An entry with the right appId but another status does
                    // not stop the scan.
                    foreach (var o in objects)
                    {
                        if (o.appId.ToString().Equals(CSPConstant.AppID))
                        {
                            if (o.status.ToString().Equals("1"))
                            {
                                result.RetResult = "true";
                                break;
                            }
                        }
                    }
                }
                else
                {
                    result.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    // This table covers lookup-specific codes, 20110 and 20123; other codes get
                    // the generic text.
                    switch (result.ErrCode)
                    {
                        case "10001":
                            result.ErrDesc = "参数格式错误";
                            break;
                        case "10004":
                            result.ErrDesc = "填入参数为空";
                            break;
                        case "10006":
                            result.ErrDesc = "appKey错误";
                            break;
                        case "20110":
                            result.ErrDesc = "用户无所属组织";
                            break;
                        case "20123":
                            result.ErrDesc = "用户不在组织内";
                            break;
                        default:
                            result.ErrDesc = "错误";
                            break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and ErrCode and IsSuccess are not changed. The
                // caller gets whatever had been filled before the exception, which, if the
                // exception came before the result check, is a fresh ResultDTO.
                LoggerAdapter.Error(e.Message);
            }
            return result;
        }


        /// <summary>
        /// 试用订阅
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public ResultDTO SetOrgSubscribePelvovo(string accessToken, string orgId, string agentCode, string refereeName)
        {
            // Starts a trial of CSPConstant.ProductID for the organization, passing the agent code
            // and referee name along. As with the subscribe call, success carries no payload
            // beyond IsSuccess.
            ResultDTO result = new ResultDTO();
            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            CSPRequestContent content = new CSPRequestContent("trialProduct");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/api/v1/appstore/trialProduct";

            // These fields go into PostDataDic, so they travel in the request body. The T6 methods
            // put theirs in UrlDataDic.
            content.PostDataDic.Add("appKey", string.Empty);
            content.PostDataDic.Add("access_token", accessToken);
            content.PostDataDic.Add("orgId", orgId);
            content.PostDataDic.Add("productId", CSPConstant.ProductID);
            content.PostDataDic.Add("agentCode", agentCode);
            content.PostDataDic.Add("refereeName", refereeName);

            // Trial and status calls go to the separate PelvovoUrl host and are tagged
            // ApiType.PELVOVO, and they send their fields in the POST body instead of the URL.
            CSPRequest request = new CSPRequest(CSPConstant.PelvovoUrl,content);
            request.ApiType = ApiType.PELVOVO;
            try
            {
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                }
                else
                {
                    // Failures from this host nest the code inside an "error" dictionary instead
                    // of a top-level errorCode. If that dictionary is missing, the null
                    // dereference lands in the catch block as "5000".
                    Dictionary<string, object> err = responseContent.HbResult["error"] as Dictionary<string, object>;

                    result.ErrCode = err["code"].ToString();
                    // Trial-specific codes such as 5010 (already purchased), 4011 (trial not
                    // supported) and 5017 (in trial) get their own descriptions.
                    switch (result.ErrCode)
                    {
                        case "1001":
                            result.ErrDesc = "参数校验错误";
                            break;
                        case "1002":
                            result.ErrDesc = "无效的appKey";
                            break;
                        case "1003":
                            result.ErrDesc = "服务器错误";
                            break;
                        case "4001":
                            result.ErrDesc = "应用不存在";
                            break;
                        case "4007":
                            result.ErrDesc = "应用未发布";
                            break;
                        case "5010":
                            result.ErrDesc = "已经购买过该应用";
                            break;
                        case "5012":
                            result.ErrDesc = "已经购买过类似应用";
                            break;
                        case "5013":
                            result.ErrDesc = "正在购买类似应用";
                            break;
                        case "4011":
                            result.ErrDesc = "应用不支持试用";
                            break;
                        case "5017":
                            result.ErrDesc = "试用中";
                            break;
                        default:
                            result.ErrDesc = "错误";
                            break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                }

                return result;
            }
            catch (Exception e)
            {
                LoggerAdapter.Error(e.Message, e);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = e.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取订阅状态
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public ResultDTO GetOrgSubscribePelvovo(string accessToken, string orgId)
        {
            // Queries the trial/purchase state of CSPConstant.ProductID for the organization. A
            // true "result" only means the query worked; the product's state comes back through
            // ErrCode and ErrDesc while IsSuccess stays true.
            ResultDTO result = new ResultDTO();
            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }
            CSPRequestContent content = new CSPRequestContent("queryOrgProductInfo");
            content.RequestType = HttpRequestTypeEnum.POST;
            content.RelativeUrl = "/api/v1/appstore/queryOrgProductInfo";
            
            content.PostDataDic.Add("appKey", string.Empty);
            content.PostDataDic.Add("access_token", accessToken);
            // productIds is sent as a bracketed list text holding one id. For example, ProductID
            // 123 is sent as "[123]".
            content.PostDataDic.Add("productIds", "[" + CSPConstant.ProductID + "]");
            content.PostDataDic.Add("orgId", orgId);

            CSPRequest request = new CSPRequest(CSPConstant.PelvovoUrl, content);
            request.ApiType = ApiType.PELVOVO;

            try
            {
                CSPResponseContent responseContent = request.ExecuteAndGetResponse();
                result.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    //订阅成功时对应反值：
                    //true，不等于成功时对应反值：{"TPlusOmPldhY":{"state":"null","useState":"null","reasonType":6,"reasonMessage":"试用已过期","offerEndTime":"null","operationStartTime":"null"}}
                    var productInfos = responseContent.HbResult["value"] as Dictionary<string, object>;

                    // The first product entry that has a reasonType sets ErrCode and ErrDesc, and
                    // the loop then breaks. Entries without reasonType are skipped. If none has
                    // one, ErrCode stays unset.
                    foreach (var o in productInfos.Values)
                    {
                        var info = o as Dictionary<string, object>;
                        if (info != null && info.ContainsKey("reasonType"))
                        {
                            // Convert.ToString handles the integer form shown in the sample. For
                            // example, reasonType 6 becomes ErrCode "6", which the switch maps to
                            // "试用已过期", while IsSuccess remains true.
                            result.ErrCode = Convert.ToString(info["reasonType"]);
                            switch (result.ErrCode)
                            {
                                case "1":
                                    result.ErrDesc = "未开通应用";
                                    break;
                                case "2":
                                    result.ErrDesc = "已购买";
                                    break;
                                case "4":
                                    result.ErrDesc = "与其他应用互斥";
                                    break;
                                case "5":
                                    // This description has a space on each side, so any exact
                                    // comparison against ErrDesc must include those spaces.
                                    result.ErrDesc = " 试用中 ";
                                    break;
                                case "6":
                                    result.ErrDesc = "试用已过期";
                                    break;
                                case "7":
                                    result.ErrDesc = "购买已过期";
                                    break;
                                case "8":
                                    result.ErrDesc = "产品不存在";
                                    break;
                                case "9":
                                    result.ErrDesc = "产品未发布";
                                    break;
                                case "10":
                                    result.ErrDesc = "互斥产品存在未支付订单";
                                    break;
                                case "11":
                                    result.ErrDesc = "应用已停用";
                                    break;
                                default:
                                    result.ErrDesc = "错误";
                                    break;
                            }
                            // The state is logged through the error logger whatever the reason
                            // type, including purchased or in-trial states.
                            LoggerAdapter.Error("订阅结果==>" + result.ErrDesc);
                            break;
                        }

                        
                    }

                }
                else
                {
                    // Failures from this endpoint carry the error object under "value", not under
                    // "error" as in the trial call.
                    Dictionary<string, object> err = responseContent.HbResult["value"] as Dictionary<string, object>;

                    result.ErrCode = err["code"].ToString();
                    switch (result.ErrCode)
                    {
                        case "1001":
                            result.ErrDesc = "参数校验错误";
                            break;
                        case "1002":
                            result.ErrDesc = "无效的appKey";
                            break;
                        case "1003":
                            result.ErrDesc = "服务器错误";
                            break;
                        case "1005":
                            result.ErrDesc = "用户不存在";
                            break;
                        case "4001":
                            result.ErrDesc = "产品不存在发布";
                            break;
                        default:
                            result.ErrDesc = "错误";
                            break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                }

                return result;
            }
            catch (Exception e)
            {
                LoggerAdapter.Error(e.Message, e);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = e.Message;
                return result;
            }
        }



        /// <summary>
        /// 市场：获取企业订阅应用
        /// </summary>
        /// <param name="orgType"></param>
        /// <param name="orgIdentify"></param>
        /// <returns></returns>
        public string organizationUser(String orgType, String orgIdentify)
        {
            try
            {
                // The raw response text is kept so that it can be returned unchanged on success.
                String ret = "";
                String returnvalid = "";

                CSPRequestContent content = new CSPRequestContent("organizationUser");

                content.RequestType = HttpRequestTypeEnum.GET;
                content.RelativeUrl = "/special_api/v1/organization/organizationUser";

                content.UrlDataDic.Add("appKey", string.Empty);
                content.UrlDataDic.Add("appSecret", string.Empty);
                // Calling ToString on a null orgType throws here, and the catch block turns that
                // into an empty-string return.
                content.UrlDataDic.Add("orgType", orgType.ToString());
                content.UrlDataDic.Add("orgIdentify", orgIdentify);

                CSPRequest request = new CSPRequest(content);
                // Execute returns the raw response text. Unlike ExecuteAndGetResponse, the parsing
                // is done here with CloudAppUtility.Deserialize into a Hashtable.
                ret = request.Execute();
                Hashtable responseTable = CloudAppUtility.Deserialize(ret);
                if (responseTable["result"].ToString().ToLower().Equals("true"))
                {
                    returnvalid = ret;
                }
                else
                {
                    // Only 20204 (organization missing) and 20216 (organization lacks the
                    // identity) are logged. Other failure codes return an empty string silently.
                    if (responseTable["errorCode"].ToString().Equals("20204"))
                    {
                        LoggerAdapter.Error("organizationUser1:20204:组织不存在");
                    }
                    if (responseTable["errorCode"].ToString().Equals("20216"))
                    {
                        LoggerAdapter.Error("organizationUser1:20216:组织没有指定身份");
                    }
                }
                // Returns the raw JSON on success, and an empty string on any reported failure or
                // when an exception is thrown.
                return returnvalid;
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return "";
            }
        }


        /// <summary>
        /// 市场：获取个人订阅应用
        /// </summary>
        /// <param name="orgType"></param>
        /// <param name="orgIdentify"></param>
        /// <param name="parm"></param>
        /// <returns></returns>
        public string organizationUser1(String orgType, String orgIdentify, String parm)
        {
            // Sends the same organizationUser query but returns the value of field parm from every
            // user, joined by spaces. For example, users [{"name":"A"},{"name":"B"}] with parm
            // "name" give "A B". It returns an empty string for a reported failure or no users,
            // and null when an exception is thrown.
            try
            {

                CSPRequestContent content = new CSPRequestContent("organizationUser");

                content.RequestType = HttpRequestTypeEnum.GET;
                content.RelativeUrl = "/special_api/v1/organization/organizationUser";

                String ret = "";
                String returnvalid = "";

                content.UrlDataDic.Add("appKey", string.Empty);
                content.UrlDataDic.Add("appSecret", string.Empty);

                content.UrlDataDic.Add("orgType", orgType.ToString());
                content.UrlDataDic.Add("orgIdentify", orgIdentify);

                CSPRequest request = new CSPRequest(content);
                ret = request.Execute();


                Hashtable responseTable = CloudAppUtility.Deserialize(ret);
                if (responseTable["result"].ToString().ToLower().Equals("true"))
                {
                    // The direct cast throws when "users" is not an array, and that exception
                    // leads to the null return.
                    object[] users = (object[])responseTable["users"];
                    for (int j = 0; j < users.Length; j++)
                    {
                        Dictionary<string, object> user = (Dictionary<string, object>)users.GetValue(j);
                        // The dictionary indexer throws when a user lacks parm, so a single
                        // incomplete user makes the whole call return null, not a partial list.
                        returnvalid = returnvalid + user[parm] + " ";
                    }
                }
                else
                {
                    if (responseTable["errorCode"].ToString().Equals("20204"))
                    {
                        LoggerAdapter.Error("organizationUser1:20204:组织不存在");
                    }
                    if (responseTable["errorCode"].ToString().Equals("20216"))
                    {
                        LoggerAdapter.Error("organizationUser1:20216:组织没有指定身份");
                    }
                }
                // Trim removes the trailing space left by the loop, so one user "A" gives "A"
                // instead of "A ".
                return returnvalid.Trim();
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 市场：获取个人订阅应用
        /// </summary>
        /// <param name="orgType"></param>
        /// <param name="orgIdentify"></param>
        /// <param name="parm"></param>
        /// <returns></returns>
        public string organizationUserString(String orgType, String orgIdentify, String parm)
        {
            // Behaves like organizationUser1, but wraps each value in single quotes. For example,
            // users A and B give "'A' 'B'".
            try
            {

                CSPRequestContent content = new CSPRequestContent("organizationUser");

                content.RequestType = HttpRequestTypeEnum.GET;
                content.RelativeUrl = "/special_api/v1/organization/organizationUser";

                String ret = "";
                String returnvalid = "";

                content.UrlDataDic.Add("appKey", string.Empty);
                content.UrlDataDic.Add("appSecret", string.Empty);

                content.UrlDataDic.Add("orgType", orgType.ToString());
                content.UrlDataDic.Add("orgIdentify", orgIdentify);

                CSPRequest request = new CSPRequest(content);
                ret = request.Execute();

                Hashtable responseTable = CloudAppUtility.Deserialize(ret);
                if (responseTable["result"].ToString().ToLower().Equals("true"))
                {
                    object[] users = (object[])responseTable["users"];
                    for (int j = 0; j < users.Length; j++)
                    {
                        Dictionary<string, object> user = (Dictionary<string, object>)users.GetValue(j);
                        // Each value is followed by a separator space, which Trim strips from the
                        // last one. Quotes inside a value are not escaped.
                        returnvalid = returnvalid + "'" + user[parm] + "' ";
                    }
                }
                else
                {
                    if (responseTable["errorCode"].ToString().Equals("20204"))
                    {
                        LoggerAdapter.Error("organizationUser1:20204:组织不存在");
                    }
                    if (responseTable["errorCode"].ToString().Equals("20216"))
                    {
                        LoggerAdapter.Error("organizationUser1:20216:组织没有指定身份");
                    }
                }
                return returnvalid.Trim();
            }
            catch (Exception ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                return null;
            }
        }


        /// <summary>
        /// 根据指定企业ID将个人加入组织及企业（企业账）
        /// </summary>
        /// <param name="inviteUserName">邀请人账号</param>
        /// <param name="isMobile">是否手机号</param>
        /// <param name="identify">注册标识</param>
        /// <param name="userName">姓名</param>
        /// <param name="orgId">企业ID</param>
        /// <returns></returns>
        public string RegCloudUserAndJoinOrg(string inviteUserName, bool isMobile, string identify, string userName, string orgId)
        {
            // Decrypts the stored app key and secret with CloudAppUtility.Decrypto, then forwards
            // the single user to the list-based overload together with the download URL.
            string appKey = CloudAppUtility.Decrypto(CSPConstant.AppKey);
            string appSecret = CloudAppUtility.Decrypto(CSPConstant.AppSecret);
            string downloadUrl = CSPConstant.CSPDownLoadUrl;

            // The tuple order (identify, isMobile, userName) must match what the overload reads
            // from each item. Swapping the two strings would register the name as the identifier.
            var users = new List<Tuple<string, bool, string>>
                {
                    Tuple.Create(identify, isMobile, userName)
                };

            // The overload's string is returned as is, with no parsing or error mapping here.
            string ret = RegCloudUserAndJoinOrg(appKey, appSecret, inviteUserName, users, orgId, downloadUrl);

            return ret;
        }
    }
}
