/*
 * Queries the CSP web API over GET for two pieces of organization data: the subscription details
 * of the current app (`CSPConstant.AppID`) within an organization, and an organization's full name
 * taken from the token owner's organization list. Each method builds a `CSPRequestContent` with
 * URL parameters, runs it through `CSPRequest`, and reads the `result` flag from `HbResult`. On a
 * false result it maps `errorCode` to a fixed description and logs it. Any exception thrown inside
 * the try block is logged and returned as a failed DTO with code "5000", so callers inspect
 * `IsSuccess` and `ErrCode` instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    public partial class CSPWebKit
    {
        /// <summary>
        /// 根据组织ID获取订阅应用信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public SubAppDetailInfoDTO NewGetOrgSubscribeHkjInfor(string accessToken, string orgId)
        {
            var dto = new SubAppDetailInfoDTO();
            try
            {
                var reqContent = new CSPRequestContent("NewGetOrgSubscribeHkjInfor")
                {
                    RequestType = HttpRequestTypeEnum.GET,
                    RelativeUrl = "/api/v1/subscribe/getOrgSubAppDetailInfo"
                };

                reqContent.UrlDataDic.Add("appKey", string.Empty);
                reqContent.UrlDataDic.Add("access_token", accessToken);
                reqContent.UrlDataDic.Add("orgId", orgId);
                var request = new CSPRequest(reqContent);
                var responseContent = request.ExecuteAndGetResponse();
                // Success comes from comparing the string form of `result` against "true"
                // case-insensitively, so "True" and "true" both count as success.
                dto.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (dto.IsSuccess)
                {
                    var orgSubAppDetailInfo =
                        Base.JSONParser.Dynamic(responseContent.HbResult["orgSubAppDetailInfo"].ToString());
                    // Only the first entry whose appId equals `CSPConstant.AppID` is used. If no
                    // entry matches, `IsSuccess` stays true while `Status` and `Version` keep
                    // their defaults.
                    foreach (var o in orgSubAppDetailInfo)
                    {
                        if (o.appId.ToString().Equals(CSPConstant.AppID))
                        {
                            dto.Status = o.status;
                            // Version is classified by its string form. Exactly "98" gives "RYB"
                            // and is the only case that copies start and end dates. Any other
                            // value whose first character is "3", such as "301", gives "ZYB".
                            // Everything else gives "Other".
                            string ver = Convert.ToString(o.authItems.version);
                            if (ver == "98")
                            {
                                dto.Version = "RYB";
                                dto.StartDate = Convert.ToString(o.startDate);
                                dto.EndDate = Convert.ToString(o.endDate);
                            }
                            else if (ver.Substring(0, 1) == "3")
                            {
                                dto.Version = "ZYB";
                            }
                            else
                            {
                                dto.Version = "Other";
                            }

                            break;
                        }
                    }
                }
                else
                {
                    dto.ErrCode = responseContent.HbResult["errorCode"].ToString();
                    // Error codes outside the listed cases get a generic description, but the raw
                    // code is still kept in `ErrCode`.
                    switch (dto.ErrCode)
                    {
                        case ("10001"):
                            dto.ErrDesc = "参数格式错误";
                            break;
                        case ("10004"):
                            dto.ErrDesc = "填入参数为空";
                            break;
                        case ("10006"):
                            dto.ErrDesc = "appKey错误";
                            break;
                        case ("20110"):
                            dto.ErrDesc = "用户无所属组织";
                            break;
                        case ("20123"):
                            dto.ErrDesc = "用户不在组织内";
                            break;
                        default:
                            dto.ErrDesc = "错误";
                            break;
                    }

                    LoggerAdapter.Error(dto.ErrCode + "==>" + dto.ErrDesc);
                }
            }
            catch (Exception e)
            {
                LoggerAdapter.Error(e.Message, e);
                dto.IsSuccess = false;
                dto.ErrCode = "5000";
                dto.ErrDesc = e.Message;
                return dto;
            }

            return dto;
        }

        /// <summary>
        /// 根据Token获取组织全称【CSP-Token】
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public ResultDTO GetCloudOrgFullName(string accessToken, string orgId)
        {
            var reqContent = new CSPRequestContent("GetCloudOrgFullName")
            {
                RequestType = HttpRequestTypeEnum.GET,
                RelativeUrl = "/api/v1/user"
            };

            reqContent.UrlDataDic.Add("appKey", string.Empty);
            reqContent.UrlDataDic.Add("access_token", accessToken);
            // `needOrgLists` is set to "1" so the user response includes `orgListInfo`, which the
            // success branch reads.
            reqContent.UrlDataDic.Add("needOrgLists", "1");
            var dto = new ResultDTO();
            var request = new CSPRequest(reqContent);
            try
            {
                var responseContent = request.ExecuteAndGetResponse();
                dto.IsSuccess = responseContent.HbResult["result"].ToString().ToLower().Equals("true");
                if (dto.IsSuccess)
                {
                    // The `as` casts yield null when the shape differs. Dereferencing that null
                    // then throws and ends in the "5000" catch path instead of an empty result.
                    var orglistInfo = responseContent.HbResult["orgListInfo"] as Dictionary<string, object>;
                    var orgs = orglistInfo["orgList"] as object[];
                    foreach (Dictionary<string, object> org in orgs)
                    {
                        // Matching compares `orgId` to each entry's orgId as a string. If none
                        // matches, `RetResult` stays unset although `IsSuccess` is true.
                        if (orgId == org["orgId"].ToString())
                        {
                            dto.RetResult = org["orgFullName"].ToString();
                            break;
                        }
                    }
                    return dto;
                }

                // Reached only when `result` was not "true", because the success branch returns
                // earlier.
                dto.ErrCode = responseContent.HbResult["errorCode"].ToString();
                switch (dto.ErrCode)
                {
                    case ("20106"):
                        dto.ErrDesc = "用户未找到";
                        break;
                    case ("20110"):
                        dto.ErrDesc = "用户无所属组织";
                        break;

                    default:
                        dto.ErrDesc = "错误";
                        break;
                }

                LoggerAdapter.Error(dto.ErrCode + "==>" + dto.ErrDesc);
                return dto;
            }
            catch (Exception e)
            {
                LoggerAdapter.Error(e.Message, e);
                dto.IsSuccess = false;
                dto.ErrCode = "5000";
                dto.ErrDesc = e.Message;
                return dto;
            }
        }
    }
}
