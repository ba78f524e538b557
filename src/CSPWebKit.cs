/*
 * Wraps the cloud account service's HTTP endpoints as synchronous methods that log a user in, look
 * a user up, send registration codes, register users, list and create organisations, add users to
 * organisations, check membership and write an organisation's external attributes. Each method
 * fills a CSPRequestContent with a request name, HTTP verb, relative URL, URL parameters and
 * sometimes post fields. It hands that object to a CSPRequest and reads the parsed reply from the
 * response's HbResult table. A reply flag ("auth_result" or "result") compared case-insensitively
 * with "true" sets IsSuccess; on failure the service's errorCode is copied, mapped to a local
 * description and logged through LoggerAdapter. Exceptions raised while executing the request or
 * reading its reply come back as a failed DTO with ErrCode "5000", and argument checks reject bad
 * input with ErrCode "4000" before any request is made.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using UpgradeAccout.DTO;

namespace UpgradeAccout
{
    /// <summary>
    /// 第三方应用网站动作操作
    /// </summary>
    public partial class CSPWebKit
    {

        #region 标准API
        /// <summary>
        /// 通过登录信息获取CLOUD用户ID
        /// </summary>
        /// <param name="identify">用户的登录名或Email</param>
        /// <param name="password">用户的登录密码</param>
        /// <param name="isMd5">元素密码为md5密文</param>
        /// <returns></returns>
        public CloudUserDTO GetCloudUserInfoByPassword(string identify, string password, bool isMd5)
        {
            // Builds a POST to the password authentication endpoint; every value goes into
            // UrlDataDic, and this call sets no PostDataDic fields.
            CSPRequestContent requestContent = new CSPRequestContent("GetCloudUserInfoByPassword");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/internal_api/client_authentication_with_userInfo";
            requestContent.UrlDataDic.Add("client_id", string.Empty);
            requestContent.UrlDataDic.Add("client_secret", string.Empty);
            requestContent.UrlDataDic.Add("auth_username", identify);
            requestContent.UrlDataDic.Add("needOrgLists", "0");
            // endpoint_id is the local clock formatted as a 14-digit timestamp to the second, so
            // two calls made within the same second send the same value.
            requestContent.UrlDataDic.Add("endpoint_id", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // With isMd5 true the caller's value is sent unchanged; otherwise the plain password
            // is passed through CloudAppUtility.GettMD5 and lower-cased. A caller that already
            // holds a hashed value must therefore pass isMd5 true, or that value is hashed a
            // second time.
            requestContent.UrlDataDic.Add("password", isMd5 ? password : CloudAppUtility.GettMD5(password).ToLower());

            CloudUserDTO result = new CloudUserDTO();
            // The request object is built outside the try block, and executing it and reading the
            // reply happen inside, so only those later steps fall back to the 5000 result below.
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                // auth_result is converted with ToString and ToLower before the comparison, so
                // "True" and "true" both count as success; any other value, including "false",
                // leads to the error branch.
                result.IsSuccess = response.HbResult["auth_result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // user_id and access_token are read only on success; the returned Identify is
                    // the caller's input, not a value taken from the reply.
                    result.UserID = response.HbResult["user_id"].ToString();
                    result.Identify = identify;
                    result.AccessToken = response.HbResult["access_token"].ToString();
                }
                else
                {
                    // The service code is kept as given and the switch only chooses the
                    // description text, so an unlisted code keeps its real ErrCode with the
                    // generic description.
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "10003": result.ErrDesc = "参数超出最大长度"; break;
                        case "20119": result.ErrDesc = "没有对应的云账号"; break;
                        case "20129": result.ErrDesc = "登录密码错误"; break;
                        case "20024": result.ErrDesc = "输入密码错误次数太多，请稍后再试"; break;
                        case "20130": result.ErrDesc = "账号未激活"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    // Service-reported failures are logged as code and description joined by ==>
                    // and still returned as a normal DTO, not thrown.
                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception from executing the request or from reading a reply key lands here;
                // ErrCode 5000 separates these from codes sent by the service, and ErrDesc carries
                // the exception message.
                LoggerAdapter.Error(ex.Message, ex);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = ex.Message;
                return result;
            }
        }


        public CloudUserDTO GetCloudUserInfoByPasswordTimeout(string identify, string password, bool isMd5, int timeout)
        {
            // Same call as GetCloudUserInfoByPassword but with a temporary timeout: the current
            // CSPConstant.CSPTimeOut is saved here, replaced by the caller's value, and put back
            // on both the success path and the exception path. The value is reached through the
            // type, not an instance, so any other request that reads it while this call runs sees
            // the changed timeout too.
            int backupTimeout = CSPConstant.CSPTimeOut;
            CSPConstant.CSPTimeOut = timeout;

            // From here to the end of the try block the request and reply handling match
            // GetCloudUserInfoByPassword step for step, so a change to one usually needs the same
            // change in the other.
            CSPRequestContent requestContent = new CSPRequestContent("GetCloudUserInfoByPassword");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/internal_api/client_authentication_with_userInfo";
            requestContent.UrlDataDic.Add("client_id", string.Empty);
            requestContent.UrlDataDic.Add("client_secret", string.Empty);
            requestContent.UrlDataDic.Add("auth_username", identify);
            requestContent.UrlDataDic.Add("needOrgLists", "0");
            requestContent.UrlDataDic.Add("endpoint_id", DateTime.Now.ToString("yyyyMMddHHmmss"));
            requestContent.UrlDataDic.Add("password", isMd5 ? password : CloudAppUtility.GettMD5(password).ToLower());

            CloudUserDTO result = new CloudUserDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["auth_result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    result.UserID = response.HbResult["user_id"].ToString();
                    result.Identify = identify;
                    result.AccessToken = response.HbResult["access_token"].ToString();
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "10003": result.ErrDesc = "参数超出最大长度"; break;
                        case "20119": result.ErrDesc = "没有对应的云账号"; break;
                        case "20129": result.ErrDesc = "登录密码错误"; break;
                        case "20024": result.ErrDesc = "输入密码错误次数太多，请稍后再试"; break;
                        case "20130": result.ErrDesc = "账号未激活"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                }

                // Restored after the reply is read and before returning, so the saved timeout is
                // back in place whether the service reported success or failure.
                CSPConstant.CSPTimeOut = backupTimeout;

                return result;
            }
            catch (Exception ex)
            {
                // The catch block restores the timeout before logging, so an exception from
                // executing the request or parsing the reply does not leave the caller's timeout
                // in force.
                CSPConstant.CSPTimeOut = backupTimeout;

                LoggerAdapter.Error(ex.Message, ex);
                result.IsSuccess = false;
                result.ErrCode = "5000";
                result.ErrDesc = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 通过登录名或Email获取用户ID
        /// </summary>
        /// <param name="identify">用户的登录名或Email</param>
        /// <returns></returns>
        public CloudUserDTO findUserByIdentify(string identify)
        {
            // Looks up an account by identifier: the identifier travels as the userIdentify post
            // field under the userInfo prefix, while appKey goes in the URL parameters.
            CSPRequestContent requestContent = new CSPRequestContent("GetCloudUserInfoByIdentify");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/internal_api/v1/user/findUserByIdentify";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.PostDataPre = "userInfo";
            requestContent.PostDataDic.Add("userIdentify", identify);

            CloudUserDTO result = new CloudUserDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                // Here result=true only means the lookup ran; whether the account exists is read
                // separately from exists.
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // RetResult keeps the raw exists value. Only "1" fills UserID and Identify;
                    // any other value, e.g. "0", returns IsSuccess true with no UserID, so callers
                    // must test RetResult and not just IsSuccess to know whether the user was
                    // found.
                    result.RetResult = response.HbResult["exists"].ToString();
                    if (result.RetResult.Equals("1"))
                    {
                        result.UserID = response.HbResult["userId"].ToString();
                        result.Identify = identify;
                    }
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    // This call has no code table: every service failure gets the generic
                    // description alongside the service's errorCode.
                    result.ErrDesc = "错误";

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 发送CLOUD用户邮箱/手机注册认证码
        /// </summary>
        /// <param name="identify">用户Email/手机号码</param>
        /// <returns></returns>
        public ResultDTO SendRegistCode(string identify)
        {
            // The request takes one of two shapes, chosen by the identifier itself.
            CSPRequestContent requestContent = null;

            // An identifier containing '@' is treated as an email and goes to the email code
            // endpoint with emailType 1; anything else, such as a string of digits, is treated as
            // a mobile number and goes to the SMS endpoint with mobileType 1. Both routes are GET
            // requests with every value in the URL parameters.
            if (identify.Contains("@"))
            {
                requestContent = new CSPRequestContent("SendRegistCode");
                requestContent.RequestType = HttpRequestTypeEnum.GET;
                requestContent.RelativeUrl = "/internal_api/v1/emailRegisterCode";
                requestContent.UrlDataDic.Add("appKey", string.Empty);
                requestContent.UrlDataDic.Add("email", identify);
                requestContent.UrlDataDic.Add("emailType", "1");
            }
            else
            {
                requestContent = new CSPRequestContent("SendRegistCode");
                requestContent.RequestType = HttpRequestTypeEnum.GET;
                requestContent.RelativeUrl = "/internal_api/v1/mobileMsg";
                requestContent.UrlDataDic.Add("appKey", string.Empty);
                requestContent.UrlDataDic.Add("mobile", identify);
                requestContent.UrlDataDic.Add("mobileType", "1");
            }

            ResultDTO result = new ResultDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                // Only failure is interpreted; on success the DTO carries nothing but IsSuccess.
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (!result.IsSuccess)
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    // Codes not listed in this table keep their value and get the generic
                    // description.
                    switch (result.ErrCode)
                    {
                        case "20203": result.ErrDesc = "组织账户名被占用"; break;
                        case "20103": result.ErrDesc = "用户的邮箱已经被占用"; break;
                        case "20105": result.ErrDesc = "用户的登录名被占用"; break;
                        case "20001": result.ErrDesc = "注册来源不存在"; break;
                        case "20010": result.ErrDesc = "注册码无效"; break;
                        case "20122": result.ErrDesc = "用户昵称被占用"; break;
                        case "20003": result.ErrDesc = "短信发送错误"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 注册CLOUD用户
        /// </summary>
        /// <param name="identify">用户Email/手机号码</param>
        /// <param name="password">登录密码</param>
        /// <param name="code">验证码</param>
        /// <param name="userName">显示名称</param>
        /// <returns></returns>
        public CloudUserDTO RegisterCloudUser(string identify, string password, string code, string userName)
        {
            // Uses the same '@' test as SendRegistCode to choose between the email route and the
            // mobile route.
            CSPRequestContent requestContent = null;

            // Email route: posts under the entUserInfo prefix with the email field. Mobile route:
            // posts under userInfo with the mobile field and also adds client_id and client_secret
            // to the URL parameters, which the email route does not send.
            if (identify.Contains("@"))
            {
                requestContent = new CSPRequestContent("RegisterCloudUser");
                requestContent.RequestType = HttpRequestTypeEnum.POST;
                requestContent.RelativeUrl = "/internal_api/v1/orgUser/regEnterUserWithEmailCode";
                requestContent.PostDataPre = "entUserInfo";
                requestContent.PostDataDic.Add("email", identify);
            }
            else
            {
                requestContent = new CSPRequestContent("RegisterCloudUser");
                requestContent.RequestType = HttpRequestTypeEnum.POST;
                requestContent.RelativeUrl = "/internal_api/v1/orgUser/regMemberUserWithMobile";
                requestContent.PostDataPre = "userInfo";
                requestContent.UrlDataDic.Add("client_id", string.Empty);
                requestContent.UrlDataDic.Add("client_secret", string.Empty);
                requestContent.PostDataDic.Add("mobile", identify);
            }

            // These values are added after the branch so both routes get them; moving one into a
            // branch would limit it to that route. The password is always hashed with GettMD5 and
            // lower-cased here, because unlike the login calls there is no flag for an already
            // hashed value.
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.PostDataDic.Add("password", CloudAppUtility.GettMD5(password).ToLower());
            requestContent.PostDataDic.Add("name", userName);
            requestContent.PostDataDic.Add("passwordLevel", "2");
            requestContent.PostDataDic.Add("originCode", string.Empty);
            requestContent.PostDataDic.Add("registCode", code);

            CloudUserDTO result = new CloudUserDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // On success only userId is read from the reply. AccessToken is set to an
                    // empty string, so a caller that needs a token must get one through a login
                    // call such as GetCloudUserInfoByPassword.
                    result.UserID = response.HbResult["userId"].ToString();
                    result.Identify = identify;
                    result.AccessToken = string.Empty;
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    // This table is wider than the one in SendRegistCode and adds codes such as
                    // 20104, 20024, 20129 and 25004; unlisted codes fall back to the generic text.
                    switch (result.ErrCode)
                    {
                        case "20203": result.ErrDesc = "组织账户名被占用"; break;
                        case "20103": result.ErrDesc = "用户的邮箱已经被占用"; break;
                        case "20104": result.ErrDesc = "用户的手机已经被占用"; break;
                        case "20105": result.ErrDesc = "用户的登录名被占用"; break;
                        case "20001": result.ErrDesc = "注册来源不存在"; break;
                        case "20010": result.ErrDesc = "注册码无效"; break;
                        case "20122": result.ErrDesc = "用户昵称被占用"; break;
                        case "20024": result.ErrDesc = "数量操作限制"; break;
                        case "20129": result.ErrDesc = "用户账号错误"; break;
                        case "25004": result.ErrDesc = "认证码不存在"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 获取CLOUD用户企业列表
        /// </summary>
        /// <param name="accessToken">登录认证</param>
        /// <returns></returns>
        public ResultDTO GetCloudOrgList(string accessToken)
        {
            // Reads the caller's user record with needOrgLists=1 so the reply carries the
            // organisation list, then filters that list with one extra request per organisation.
            CSPRequestContent requestContent = new CSPRequestContent("GetCloudOrgList");
            requestContent.RequestType = HttpRequestTypeEnum.GET;
            requestContent.RelativeUrl = "/api/v1/user";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("access_token", accessToken);
            requestContent.UrlDataDic.Add("needOrgLists", "1");

            ResultDTO result = new ResultDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // orgListInfo is cast to a dictionary that holds an orgList array; if either
                    // cast yields null, the next access throws and the catch returns ErrCode 5000.
                    Dictionary<string, object> orgListInfo = response.HbResult["orgListInfo"] as Dictionary<string, object>;
                    object[] orgListObj = orgListInfo["orgList"] as object[];

                    // foreach casts each element to Dictionary<string, object>; an element of
                    // another type throws InvalidCastException, which also ends in the 5000
                    // result.
                    foreach (Dictionary<string, object> orgItem in orgListObj)
                    {
                        // GetOrgIsSubscribeT6 is called with the same access token for each
                        // organisation in turn, so N organisations cost N+1 requests in sequence.
                        // An organisation is kept only when that call's RetResult is not exactly
                        // "true"; this comparison is case-sensitive.
                        if (!GetOrgIsSubscribeT6(accessToken, orgItem["orgId"].ToString()).RetResult.Equals("true"))
                        {
                            // Each kept organisation is appended as orgId, a carriage return,
                            // orgFullName and a newline. Example: organisations 11/Alpha and
                            // 12/Beta, both kept, give "11\rAlpha\n12\rBeta\n" before trimming.
                            result.RetResult += orgItem["orgId"].ToString() + "\r" + orgItem["orgFullName"].ToString() + "\n";
                        }
                    }

                    // Only trailing newlines are removed, so the example becomes
                    // "11\rAlpha\n12\rBeta"; records are separated by \n and the two fields of
                    // each record by \r.
                    result.RetResult = result.RetResult.TrimEnd(new char[] { '\n' });
                    // The success path returns here, so the logging call after the if/else runs
                    // only for failures.
                    return result;
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "20106": result.ErrDesc = "用户未找到"; break;
                        case "20110": result.ErrDesc = "用户无所属组织"; break;
                        default: result.ErrDesc = "错误"; break;
                    }
                }

                // Reached only from the failure branch, after the error code has been mapped.
                LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 创建CLOUD用户企业
        /// </summary>
        /// <param name="accessToken">登录认证</param>
        /// <param name="orgFullName">企业全称</param>
        /// <param name="orgSecret">企业未知因子串</param>
        /// <returns></returns>
        public CloudOrgDTO CreateCloudOrg(string accessToken, string orgFullName, string orgSecret)
        {
            // The DTO is created first so the name check below can return it without making any
            // request.
            CloudOrgDTO result = new CloudOrgDTO();

            // A null or empty name is refused locally with ErrCode 4000. No other argument is
            // checked, so an empty access token or secret is still sent.
            if (string.IsNullOrEmpty(orgFullName))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "企业名称不能为空";
                return result;
            }

            CSPRequestContent requestContent = new CSPRequestContent("CreateCloudOrg");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/api/v1/orgUser/createNewOrg";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("access_token", accessToken);
            // orgSecret is sent as a URL parameter, while the name goes in the post body under the
            // entUserInfo prefix.
            requestContent.UrlDataDic.Add("orgSecret", orgSecret);
            requestContent.PostDataPre = "entUserInfo";
            requestContent.PostDataDic.Add("orgFullName", orgFullName);

            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // orgId comes from the reply; OrgFullName is copied from the argument, not
                    // read back from the service.
                    result.OrgId = response.HbResult["orgId"].ToString();
                    result.OrgFullName = orgFullName;
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "10003": result.ErrDesc = "参数超出最大长度"; break;
                        case "20231": result.ErrDesc = "企业全称被占用"; break;
                        case "20143": result.ErrDesc = "用户和isv关系不存在"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 将CLOUD用户加入企业
        /// </summary>
        /// <param name="orgId">企业ID</param>
        /// <param name="orgFullName">企业全称</param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public CloudOrgDTO JoinCloudOrg(string orgId, string orgFullName, string userId)
        {
            // Adds an existing user to an organisation through the app-level endpoint. The caller
            // is identified by appKey and appSecret in the URL rather than by a user access token,
            // and orgId and userId travel as post fields under orgUserInfo.
            CSPRequestContent requestContent = new CSPRequestContent("JoinCloudOrg");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/special_api/v1/orgAddExistsUser";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("appSecret", string.Empty);
            requestContent.PostDataPre = "orgUserInfo";
            requestContent.PostDataDic.Add("orgId", orgId);
            requestContent.PostDataDic.Add("userId", userId);

            CloudOrgDTO result = new CloudOrgDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // orgFullName is never sent; it is only copied into the result together with
                    // orgId, so the caller gets a filled CloudOrgDTO on success.
                    result.OrgId = orgId;
                    result.OrgFullName = orgFullName;
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    // Unlisted codes keep their value and get the generic text.
                    switch (result.ErrCode)
                    {
                        case "20235": result.ErrDesc = "appKey没有访问权限"; break;
                        case "20204": result.ErrDesc = "企业不存在"; break;
                        case "20119": result.ErrDesc = "用户登陆信息未找到"; break;
                        case "20116": result.ErrDesc = "用户已经在企业中"; break;
                        case "20110": result.ErrDesc = "用户无所属企业"; break;
                        case "20230": result.ErrDesc = "企业管理员禁止离开企业"; break;
                        case "20106": result.ErrDesc = "用户未找到"; break;
                        case "20802": result.ErrDesc = "员工不存在"; break;
                        case "20811": result.ErrDesc = "员工已经绑定了用户"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 判断$userId$是否是企业$orgId$员工
        /// </summary>
        /// <param name="orgId">企业ID</param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public ResultDTO GetJoinedCloudUserId(string orgId, string userId)
        {
            // Sends userId as the userIdList URL parameter and reads back per-user membership;
            // this method looks only at the first entry of the reply.
            CSPRequestContent requestContent = new CSPRequestContent("GetJoinedCloudUserId");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/special_api/v1/orgUser/judgeUsersInOrg";
            requestContent.UrlDataDic.Add("appSecret", string.Empty);
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("orgId", orgId);
            requestContent.UrlDataDic.Add("userIdList", userId);

            ResultDTO result = new ResultDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    // userInfo is cast to an object array; if the cast yields null, the Length
                    // check throws and the catch turns that into 5000.
                    object[] outObj = response.HbResult["userInfo"] as object[];
                    if (outObj.Length > 0)
                    {
                        Dictionary<string, object> info = outObj[0] as Dictionary<string, object>;
                        // RetResult becomes the first entry's isInOrg in lower case, e.g. "True"
                        // becomes "true"; if several ids were passed, the other entries are
                        // ignored.
                        result.RetResult = info["isInOrg"].ToString().ToLower();
                    }
                    else
                    {
                        // An empty userInfo array is reported with ErrCode 5000 while IsSuccess
                        // stays true, so callers must check RetResult or ErrCode as well as
                        // IsSuccess.
                        result.ErrCode = "5000";
                        result.ErrDesc = "错误";
                        LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                    }
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    result.ErrDesc = "错误";
                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 判断$userId$是否是企业$orgId$员工集
        /// </summary>
        /// <param name="orgId">企业ID</param>
        /// <param name="userId">用户ID集</param>
        /// <returns></returns>
        public ResultDTO GetJoinedCloudUserIdList(string orgId, string userId)
        {
            // Same endpoint and parameters as GetJoinedCloudUserId. The userId argument is passed
            // through unchanged as userIdList, so the caller must supply it already in the list
            // form the service accepts.
            CSPRequestContent requestContent = new CSPRequestContent("GetJoinedCloudUserIdList");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/special_api/v1/orgUser/judgeUsersInOrg";
            requestContent.UrlDataDic.Add("appSecret", string.Empty);
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("orgId", orgId);
            requestContent.UrlDataDic.Add("userIdList", userId);

            ResultDTO result = new ResultDTO();
            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (result.IsSuccess)
                {
                    object[] outObj = response.HbResult["userInfo"] as object[];
                    if (outObj.Length > 0)
                    {
                        // RetResult is reset to an empty string before appending, so the result
                        // holds only ids from this reply.
                        result.RetResult = string.Empty;
                        foreach (Dictionary<string, object> info in outObj)
                        {
                            // An entry is kept only when its isInOrg reads "true" in any letter
                            // case; entries outside the organisation are dropped without an error.
                            if (info["isInOrg"].ToString().ToLower().Equals("true"))
                            {
                                // Example: entries u1 true, u2 false, u3 true build "u1,u3,",
                                // which the trim below turns into "u1,u3". If none are members,
                                // the result is an empty string.
                                result.RetResult += info["userId"].ToString() + ",";
                            }
                        }
                        result.RetResult = result.RetResult.TrimEnd(new char[] { ',' });
                    }
                    else
                    {
                        // As in the single-user method, an empty array gives ErrCode 5000 while
                        // IsSuccess stays true.
                        result.ErrCode = "5000";
                        result.ErrDesc = "错误";
                        LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
                    }
                }
                else
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    result.ErrDesc = "错误";
                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 设置CLOUD企业的标识码
        /// </summary>
        /// <param name="accessToken">登录认证</param>
        /// <param name="orgId">企业ID</param>
        /// <param name="uniqueCode">企业的标识码</param>
        /// <param name="uniqueId">企业的唯一编码</param>
        /// <returns></returns>
        public ResultDTO SetCloudOrgUnique(string accessToken, string orgId, string uniqueCode, string uniqueId)
        {
            // Validation runs before any request. The four arguments are checked in order, and the
            // first null or empty one is reported with ErrCode 4000 and its name in ErrDesc; e.g.
            // an empty orgId together with an empty uniqueId reports only orgId.
            ResultDTO result = new ResultDTO();

            if (string.IsNullOrEmpty(accessToken))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "accessToken为空";
                return result;
            }

            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            if (string.IsNullOrEmpty(uniqueCode))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "uniqueCode为空";
                return result;
            }

            if (string.IsNullOrEmpty(uniqueId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "uniqueId为空";
                return result;
            }

            // Uses the same request name and endpoint as SetCloudOrgUniqueCode; the only
            // difference is that two keys are written into external instead of one.
            CSPRequestContent requestContent = new CSPRequestContent("SetCloudOrgUniqueCode");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/api/v1/orgExternal/setOrgExternal";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("appSecret", string.Empty);
            requestContent.UrlDataDic.Add("access_token", accessToken);
            requestContent.UrlDataDic.Add("orgId", orgId);
            // external is JSON text built by concatenation, with uniqueCode and uniqueId placed
            // between quotes exactly as passed.
            requestContent.UrlDataDic.Add("external", "{\"tplusEnterpriseUniqueCode\":\"" + uniqueCode + "\",\"tplusEnterpriseUniqueId\":\"" + uniqueId + "\"}");


            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                // On success nothing is read beyond the result flag.
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (!result.IsSuccess)
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "20204": result.ErrDesc = "企业不存在"; break;
                        case "20238": result.ErrDesc = "企业扩展信息为空"; break;
                        case "50000": result.ErrDesc = "查询时异常"; break;
                        case "20305": result.ErrDesc = "appKey无访问权限"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 设置CLOUD企业的云标识码
        /// </summary>
        /// <param name="accessToken">登录认证</param>
        /// <param name="orgId">企业ID</param>
        /// <param name="uniqueCode">企业的云标识码</param>
        /// <returns></returns>
        public ResultDTO SetCloudOrgUniqueCode(string accessToken, string orgId, string uniqueCode)
        {
            // Same checks and request as SetCloudOrgUnique without the uniqueId argument: three
            // arguments are checked in order, and then a single key is written into external.
            ResultDTO result = new ResultDTO();

            if (string.IsNullOrEmpty(accessToken))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "accessToken为空";
                return result;
            }

            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            if (string.IsNullOrEmpty(uniqueCode))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "uniqueCode为空";
                return result;
            }

            CSPRequestContent requestContent = new CSPRequestContent("SetCloudOrgUniqueCode");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/api/v1/orgExternal/setOrgExternal";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("appSecret", string.Empty);
            requestContent.UrlDataDic.Add("access_token", accessToken);
            requestContent.UrlDataDic.Add("orgId", orgId);
            // Only the code key is written into the external JSON text, inserted between quotes as
            // passed.
            requestContent.UrlDataDic.Add("external", "{\"tplusEnterpriseUniqueCode\":\"" + uniqueCode + "\"}");


            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (!result.IsSuccess)
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    switch (result.ErrCode)
                    {
                        case "20204": result.ErrDesc = "企业不存在"; break;
                        case "20238": result.ErrDesc = "企业扩展信息为空"; break;
                        case "50000": result.ErrDesc = "查询时异常"; break;
                        case "20305": result.ErrDesc = "appKey无访问权限"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        /// 设置CLOUD企业的加密锁
        /// </summary>
        /// <param name="orgId">企业ID</param>
        /// <param name="dogId">企业加密锁ID</param>
        public ResultDTO SetCloudOrgDogID(string orgId, string dogId)
        {
            // Unlike the two setters above, this method takes no access token. It uses the by-app
            // endpoint with appKey and appSecret, so only orgId and dogId are checked, in that
            // order, each failing with ErrCode 4000.
            ResultDTO result = new ResultDTO();

            if (string.IsNullOrEmpty(orgId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "orgId为空";
                return result;
            }

            if (string.IsNullOrEmpty(dogId))
            {
                result.IsSuccess = false;
                result.ErrCode = "4000";
                result.ErrDesc = "dogId为空";
                return result;
            }

            CSPRequestContent requestContent = new CSPRequestContent("SetCloudOrgDogID");
            requestContent.RequestType = HttpRequestTypeEnum.POST;
            requestContent.RelativeUrl = "/special_api/v1/orgExternal/setOrgExternalByApp";
            requestContent.UrlDataDic.Add("appKey", string.Empty);
            requestContent.UrlDataDic.Add("appSecret", string.Empty);
            requestContent.UrlDataDic.Add("orgId", orgId);
            // dogId is written as the single dogNum key of the external JSON text, inserted
            // between quotes as passed.
            requestContent.UrlDataDic.Add("external", "{\"dogNum\":\"" + dogId + "\"}");

            CSPRequest cspRequest = new CSPRequest(requestContent);

            try
            {
                CSPResponseContent response = cspRequest.ExecuteAndGetResponse();
                result.IsSuccess = response.HbResult["result"].ToString().ToLower().Equals("true");
                if (!result.IsSuccess)
                {
                    result.ErrCode = response.HbResult["errorCode"].ToString();
                    // This table covers parameter and app credential errors and the case where the
                    // organisation has not subscribed to the app; unlisted codes keep their value
                    // and get the generic text.
                    switch (result.ErrCode)
                    {
                        case "10001": result.ErrDesc = "参数格式错误"; break;
                        case "10004": result.ErrDesc = "填入参数为空"; break;
                        case "10006": result.ErrDesc = "appKey错误"; break;
                        case "10007": result.ErrDesc = "appSecret错误"; break;
                        case "20123": result.ErrDesc = "用户不在组织的企业客户身份中"; break;
                        case "20305": result.ErrDesc = "appKey没有访问权限"; break;
                        case "20306": result.ErrDesc = "应用不存在"; break;
                        case "20310": result.ErrDesc = "企业未订阅应用"; break;
                        default: result.ErrDesc = "错误"; break;
                    }

                    LoggerAdapter.Error(result.ErrCode + "==>" + result.ErrDesc);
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
        #endregion

    }
}
