/*
 * Obtains an access token from the service at CSPConstant.CSPUrl, using settings loaded from
 * CSPConstant when the class is first used. GetToken first calls GetAuthCode. If the reply holds a
 * code, the user is already logged in and GetTokenByAuthCode exchanges that code at /oauth/token.
 * If it holds an auth_code, Authentication posts the user name and MD5-hashed password. Each
 * request parses its reply in a callback, and a reply without the expected field goes to
 * ExceptionHandling, which always throws a BusinessException. Other failures are wrapped in a
 * BusinessException with code 90000 that carries the request URL and the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UpgradeAccout.Base;

namespace UpgradeAccout
{
    public class CIAApiHelper
    {
        /// <summary>
        /// Builds a new HttpApiCaller on every read, pointed at CSPConstant.CSPUrl, so no caller
        /// instance is shared between requests. The catch blocks read it again only to get the base
        /// URL for the logged request address.
        /// </summary>
        private static HttpApiCaller _httpCaller
        {
            get
            {
                HttpApiCaller helper = new HttpApiCaller(); 

                helper.ApiUrl = CSPConstant.CSPUrl; 
                return helper;
            }
        }
        static CIAApiHelper()
        {
            // Config is loaded first so that the ClientID and ClientSecret copied below hold the
            // loaded values; this runs once, before the first use of any static member.
            CSPConstant.LoadConfig();
            ClientID = CSPConstant.ClientID;
            ClientSecret = CSPConstant.ClientSecret;
        }
        /// <summary>
        /// CIA地址
        /// </summary>
        public static string CIAUrl { get; private set; }
        /// <summary>
        /// AppKey
        /// </summary>
        public static string AppKey { get; private set; }
        /// <summary>
        /// AppSecret
        /// </summary>
        public static string AppSecret { get; private set; }
        /// <summary>
        /// ClientID
        /// </summary>
        public static string ClientID { get; private set; }
        /// <summary>
        /// ClientSecret
        /// </summary>
        public static string ClientSecret { get; private set; }
        /// <summary>
        /// 获取认证码
        /// </summary>
        /// <returns></returns>
        public static object GetAuthCode()
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();

            parms.Add("client_id", CSPConstant.ClientID);
            // Names the JSONP wrapper function, which is why the callback below strips the
            // "callback(" prefix from the reply.
            parms.Add("callback", "callback");
            object ret = null;

            try
            {
                // AppName is static on HttpApiCaller, so every request method in this class resets
                // it to empty before calling Request.
                HttpApiCaller.AppName = "";
                _httpCaller.Request("/internal_api/authorizeByJsonp", parms, (s) =>
                {
                    // Turns JSONP into plain JSON, for example callback({"auth_code":"a1"});
                    // becomes {"auth_code":"a1"}; every "});" in the text is replaced, not only
                    // the last one.
                    s = s.Replace("callback(", "").Replace("});", "}");
                    dynamic r = s.Dynamic();

                    // An auth_code means the user must still sign in with credentials, while a
                    // code means an existing login whose code can be exchanged directly; auth_code
                    // is checked first when both are present.
                    if (!string.IsNullOrEmpty(r.auth_code))
                    {
                        ret = new { IsLogined = false, AuthCode = r.auth_code };
                    }
                    else if (!string.IsNullOrEmpty(r.code))
                    {
                        ret = new { IsLogined = true, Code = r.code };
                    }
                    else
                    {
                        // ExceptionHandling always throws, so ret stays null only if Request never
                        // invokes the callback.
                        ExceptionHandling("/internal_api/authorizeByJsonp", r, s);
                    }
                });
            }
            catch (BusinessException ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                throw ex;
            }
            catch (Exception ex)
            {
                BusinessException exx;
                // A JSON parse failure is recognised by the text of the exception message and
                // reported as a network data format error that asks the user to check the external
                // connection; any other message is passed on unchanged.
                if (ex.Message.Contains("无效的 JSON 基元"))
                {
                    exx = new BusinessException("90000", "网络请求数据格式错误，请检查是否连接外网", "", "");
                }
                else
                {
                    exx = new BusinessException("90000", ex.Message, "", "");
                }
                // Variables hold the full request URL and the original message, and are logged
                // with the exception.
                exx.Variables = new List<string>() { _httpCaller.ApiUrl + "/internal_api/authorizeByJsonp", ex.Message };
                LoggerAdapter.Error(exx.Variables, exx);
                throw exx;
            }

            return ret;
        }
        /// <summary>
        /// 获取 token
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GetToken(string userName, string password)
        {
            try
            {
                // Dynamic because GetAuthCode returns one of two anonymous shapes: IsLogined true
                // with Code, or IsLogined false with AuthCode.
                dynamic authCodeResult = GetAuthCode();

                // A null result is logged and reported as a business error, before the next line
                // would dereference it.
                if (authCodeResult == null)
                {
                    LoggerAdapter.Error("身份验证码无效");
                    throw new BusinessException("90000", "身份验证码无效", "", "");
                }

                // Each branch reads only the member its shape has; reading Code on the AuthCode
                // shape would fail at run time.
                if (authCodeResult.IsLogined)
                {
                    return GetTokenByAuthCode(authCodeResult.Code);
                }

                return Authentication(userName, password, authCodeResult.AuthCode);
            }
            catch (BusinessException ex)
            {
                // Only BusinessException is caught and rethrown; any other exception raised here
                // leaves the method uncaught.
                throw ex;
            }        
        }
        /// <summary>
        /// 换取token
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public static string Authentication(string userName, string password, string authCode)
        {
            // The password is replaced by its 32-character MD5 hash before it is added to the
            // request, so the plain text is not sent.
            password = MD5.GetMD5_32(password);
            Dictionary<string, string> parms = new Dictionary<string, string>();

            // Holds the same value as CSPConstant.ClientID, copied by the static constructor.
            parms.Add("client_id", CIAApiHelper.ClientID);
            parms.Add("client_secret", CIAApiHelper.ClientSecret);
            parms.Add("auth_code", authCode);
            parms.Add("auth_username", userName);
            parms.Add("password", password);
            string token = string.Empty;

            try
            {
                HttpApiCaller.AppName = "";
                _httpCaller.Request("/internal_api/authentication", parms, (s) =>
                {
                    dynamic r = s.Dynamic();

                    // Any response without access_token goes to ExceptionHandling, which always
                    // throws, so an empty token is returned only if Request never calls back.
                    if (r.access_token != null)
                    {
                        token = r.access_token;
                    }
                    else
                    {
                        ExceptionHandling("/internal_api/authentication", r, s);
                    }
                });
            }
            catch (BusinessException ex)
            {
                // Errors raised by ExceptionHandling inside the callback are already logged there,
                // so they are logged a second time here.
                LoggerAdapter.Error(ex.Message, ex);
                throw ex;
            }
            catch (Exception ex)
            {
                BusinessException exx = new BusinessException("90000", ex.Message, "", "");
                exx.Variables = new List<string>() { _httpCaller.ApiUrl + "/internal_api/authentication", ex.Message };
                LoggerAdapter.Error(exx.Variables, exx);
                throw exx;
            }

            // Empty only if the callback never ran; otherwise it holds access_token or an
            // exception has been thrown.
            return token;
        }
        /// <summary>
        /// 根据认证码获取 token
        /// </summary>
        /// <param name="authCode"></param>
        /// <returns></returns>
        public static string GetTokenByAuthCode(string authCode)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();

            parms.Add("client_id", ClientID);
            parms.Add("client_secret", ClientSecret);
            parms.Add("code", authCode);
            // An OAuth 2.0 authorization-code exchange: the client credentials plus the code that
            // GetAuthCode returned for an existing login.
            parms.Add("grant_type", "authorization_code");
            string token = string.Empty;

            try
            {
                HttpApiCaller.AppName = "";
                _httpCaller.Request("/oauth/token", parms, (s) =>
                {
                    dynamic r = s.Dynamic();

                    if (r.access_token != null)
                    {
                        token = r.access_token;
                    }
                    else
                    {
                        // Error replies from this endpoint use the same errorCode mapping as the
                        // other requests.
                        ExceptionHandling("/oauth/token", r, s);
                    }
                });
            }
            catch (BusinessException ex)
            {
                LoggerAdapter.Error(ex.Message, ex);
                throw ex;
            }
            catch (Exception ex)
            {
                BusinessException exx = new BusinessException("90000", ex.Message, "", "");
                exx.Variables = new List<string>() { _httpCaller.ApiUrl + "/oauth/token", ex.Message };
                LoggerAdapter.Error(exx.Variables, exx);
                throw exx;
            }

            return token;
        }
        /// <summary>
        /// 错误的处理
        /// </summary>
        /// <param name="api"></param>
        /// <param name="exObj"></param>
        /// <param name="exStr"></param>
        private static void ExceptionHandling(string api, dynamic exObj, string exStr)
        {
            // Only the errorCode values listed below get a specific message, and the
            // BusinessException keeps the service's own code; a missing or unlisted errorCode
            // falls through to the generic error at the end.
            if (exObj.errorCode != null)
            {
                if (exObj.errorCode == "20119")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "您输入的畅捷通账户不存在", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "20129")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "您输入的密码不正确", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "25003")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "认证码与客户端不匹配", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "25004")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "认证码不存在", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "25019")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "client_id与client_secret不匹配", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "25020")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "指定client_id的客户端不存在", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "25021")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "client_id与redirect不匹配", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "25032")
                {
                    BusinessException ex = new BusinessException(exObj.errorCode, "授权码没有对应的CIC值", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
                else if (exObj.errorCode == "20024")
                {
                    // This code reports a lockout after too many wrong passwords, and the message
                    // tells the user to wait 15 minutes.
                    BusinessException ex = new BusinessException(exObj.errorCode, "密码输入错误次数过多,请等15分钟后再试", "", "");
                    LoggerAdapter.Error(ex.Message, ex);
                    throw ex;
                }
            }

            // Reached whenever no branch above threw, so the method never returns normally;
            // Variables hold the full URL and the raw reply text for the log.
            BusinessException exx = new BusinessException("SysManage_Authentication_CIA_90000", "调用CIA接口异常", "", "");
            exx.Variables = new List<string>() { _httpCaller.ApiUrl + api, exStr };
            LoggerAdapter.Error(exx.Variables, exx);
            throw exx;
        }
      
    }
}
